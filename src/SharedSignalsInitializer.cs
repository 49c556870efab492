/*
 * On Start, registers the signal set that matches the active game config, unless GlobalContext
 * already has a manager and registered signals. Only the first scene that runs this decides which
 * set is used.
 */
using UnityEngine;
using Freecell;

public class SharedSignalsInitializer : MonoBehaviour
{
    private void Start()
    {
        // Skipping here stops a later scene from creating a second manager in place of the first.
        if(!GlobalContext.IsInitialized)
        {
            var gameConfig = AppModel.ActiveConfig;
            // Every other config gets the common signals (One Solitaire's add its countdown).
            if (gameConfig == AppModel.GameConfig.Freecell)
            {
                GlobalContext.RegisterSignals(new FreecellSignals());
            }
            else
            {
                GlobalContext.RegisterSignals(gameConfig == AppModel.GameConfig.OneSolitaire ? new OneSolitaire.OneSolitaireSignals() : new SignalContextCommon());
            }
        }

    }

    private void Update()
    {
        
    }
}
