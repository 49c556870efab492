using UnityEngine;
using Freecell;

public class SharedSignalsInitializer : MonoBehaviour
{
    private void Start()
    {
        // Registers only once per app run; later scenes skip because GlobalContext persists.
        if(!GlobalContext.IsInitialized)
        {
            var gameConfig = AppModel.ActiveConfig;
            // For any other config nothing is registered, and signal invokes will throw.
            if (gameConfig == AppModel.GameConfig.Freecell)
            {
                GlobalContext.RegisterSignals(new FreecellSignals());
            }
        }

    }

    private void Update()
    {
        
    }
}
