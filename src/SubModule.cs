/*
 * Mod entry point: whether a campaign starts new or is loaded from a save, it adds a new
 * DiaglogTestCampaignBehavior to the game starter. The other overrides only check the game type or
 * do nothing.
 */
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace DNDMB2
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
        }
     
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            if (game.GameType is Campaign)
            {
                
            }
        }
        public override void OnCampaignStart(Game game, object starterObject)
        {
            if (game.GameType is Campaign)
            {
                // The starter object is cast to CampaignGameStarter only after the game type has
                // been confirmed as a campaign, here and in OnGameLoaded.
                CampaignGameStarter gameInitializer = (CampaignGameStarter)starterObject;
                AddBehaviors(gameInitializer);
            }
            
        }

        public override void OnGameInitializationFinished(Game game)
        {
            if (game.GameType is Campaign)
            {

            }
        }

        public override void OnGameLoaded(Game game, object initializerObject)
        {
            if (game.GameType is Campaign)
            {
                CampaignGameStarter gameInitializer = (CampaignGameStarter)initializerObject;
                this.AddBehaviors(gameInitializer);
            }
        }

        private void AddBehaviors(CampaignGameStarter gameInitializer)
        {
            // Each call creates a fresh behavior instance, so its fields start from their defaults
            // in every session.
            gameInitializer.AddBehavior(new DiaglogTestCampaignBehavior());
        }


        public override void OnNewGameCreated(Game game, object initializerObject)
        {
 
        }
    }
}
