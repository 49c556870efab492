/*
 * Highlights the scoring key row that matches a card's value and eases every row between its
 * active and inactive scale and colour each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class PyramidScoringKeyView : MonoBehaviour
{
    public Graphic[] keyRows;
    public float scaleActive = 1.2f;
    public float scaleInactive = 1f;
    public Color colorActive = Colors.white();
    public Color colorInactive = Colors.white(0.5f);


    private int activeIndex = -1;
    private float[] activeScales;
    public float activeScaleUp = 3f;
    public float activeScaleDown = 3f;


    void Awake()
    {
        int len = keyRows.Length;
        activeScales = new float[len];
        for (int i = 0; i < len; ++i)
            activeScales[i] = 0;
    }

    public void show(Card cardModel)
    {
        activeIndex = 0;

        // King has row 0 to itself. Rows 1 to 6 each pair a value from the top of the rank order
        // with one from the bottom: Queen/Ace, Jack/Two, Ten/Three, Nine/Four, Eight/Five and
        // Seven/Six. Any other value stays on row 0.
        switch (cardModel.val)
        {
            case Card.Value.King:
                activeIndex = 0;
                break;
            case Card.Value.Queen:
            case Card.Value.Ace:
                activeIndex = 1;
                break;
            case Card.Value.Jack:
            case Card.Value.Two:
                activeIndex = 2;
                break;
            case Card.Value.Ten:
            case Card.Value.Three:
                activeIndex = 3;
                break;
            case Card.Value.Nine:
            case Card.Value.Four:
                activeIndex = 4;
                break;
            case Card.Value.Eight:
            case Card.Value.Five:
                activeIndex = 5;
                break;
            case Card.Value.Seven:
            case Card.Value.Six:
                activeIndex = 6;
                break;
        }

        keyRows[activeIndex].color = colorActive;
        keyRows[activeIndex].transform.localScale = scaleActive * Vector3.one;
    }

    public void reset()
    {
        // With no active row, Update eases every row back to inactive.
        activeIndex = -1;
    }

    void Update()
    {
        // Each row's blend moves toward 1 when the row is active and toward 0 otherwise, at
        // activeScaleUp or activeScaleDown per second, clamped to 0..1. At the default of 3 a full
        // change takes about a third of a second, and the blend drives both scale and colour.
        int len = keyRows.Length;

        for (int i = 0; i < len; ++i)
        {
            if (i == activeIndex)
                activeScales[i] += Time.deltaTime * activeScaleUp;
            else
                activeScales[i] -= Time.deltaTime * activeScaleDown;

            activeScales[i] = Mathf.Clamp01(activeScales[i]);
            keyRows[i].transform.localScale = Mathf.Lerp(scaleInactive, scaleActive, activeScales[i]) * Vector3.one;
            keyRows[i].color = Color.Lerp(colorInactive, colorActive, activeScales[i]);
        }
    }
}
