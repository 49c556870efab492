/*
 * Keeps the most recently awakened FX as a static instance and creates suit effect objects from
 * prefab arrays grouped by size.
 */
using UnityEngine;

public class FX : MonoBehaviour
{
  public static FX instance;
  private void Awake()
  {
    instance = this;
  }
  public GameObject[] suits150;
  public GameObject[] suits80;
  public GameObject[] suits40;
  public GameObject[] suits20;
  /// <summary>
  /// A size above 80 uses suits150, 40 to 80 uses suits80, 20 to 39 uses suits40, and anything
  /// smaller uses suits20; returns null when the chosen array lacks the suit index.
  /// </summary>
  public GameObject getSuit(Card.Suit suit, int size)
  {
    int index = (int)suit;
    GameObject prefab = null;
    if (size > 80)
    {
      if (suits150.Length > index)
      {
        prefab = suits150[index];
      }
    }
    else if (size >= 40)
    {
      if (suits80.Length > index)
      {
        prefab = suits80[index];
      }
    }
    else if (size >= 20)
    {
      if (suits40.Length > index)
      {
        prefab = suits40[index];
      }
    }
    else
    {
      if (suits20.Length > index)
      {
        prefab = suits20[index];
      }
    }
    if (prefab != null)
    {
      return GameObject.Instantiate(prefab);
    }
    return null;
  }
}
