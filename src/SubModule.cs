/*
 * Declares the mod's settings and its entry point. BanditrySettings holds the options stored
 * through ModLib. Main applies the Harmony patches on load, renames the party template file to
 * match the settings before the first module screen, and adds the campaign behaviors when a
 * campaign starts.
 */
using Banditry.Behaviors;
using Banditry.Utils;
using HarmonyLib;
using System.Linq;

using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace Banditry
{
    using ModLib.Definitions;
    using ModLib.Definitions.Attributes;
    using System.Xml.Serialization;

    public class BanditrySettings : SettingsBase
    {
        public const string InstanceID = "Banditry_Settings";

        /// <summary>
        /// Fetched from ModLib's settings database on each access.
        /// </summary>
        public static BanditrySettings Instance =>
            SettingsDatabase.GetSettings<BanditrySettings>();
        public override string ModName => "Banditry";
        public override string ModuleFolderName => "Banditry";
        [XmlElement]
        public override string ID { get; set; } = InstanceID;

        /// <summary>
        /// The 1 and 4 are the bounds the settings menu allows for this value.
        /// </summary>
        [XmlElement]
        [SettingProperty("Hideout Recruitable Multiplier", 1, 4, "This determines the max amount of troops you can recruits from a hideout, based on the current amount of troops in the hideout. ((Amount / 10) * Multiplier)")]
        public float HideoutRecruitableMultiplier { get; set; } = 2;

        [XmlElement]
        [SettingProperty("Gang Leaders Recruitable Multiplier", 1, 4, "This determines the max amount of troops you can recruits from local gangleaders in towns, based on the current relationship with the local gangleaders. (Sqrt(Relation / 10) * Multiplier)")]
        public float TownRecruitableMultiplier { get; set; } = 2;

        [XmlElement]
        [SettingProperty("Enable New Bandit Party Templates", "Enables the new bandit party templates added with this mod, if disabled uses the vanilla templates. This currently only affects looter parties.")]
        public bool IsEnablePartyTemplatesTrue { get; set; } = true;

        [XmlElement]
        [SettingProperty("Remove Modded Data from Save", "If activated, removes Banditry mod data from your save allowing you to safely stop using this mod while in the middle of a campaign. You must have this enabled, then enter your save-game to remove the modded data.")]
        public bool IsDeactivateModTrue { get; set; } = false;
    }

    public class Main : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            var harmony = new Harmony("MBBanditryMod");
            // PatchAll applies every Harmony patch class in this assembly.
            harmony.PatchAll();
        }

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            // Templates stay on only when they are enabled and the mod is not being removed, so
            // the removal flag turns them off too.
            if (BanditrySettings.Instance.IsEnablePartyTemplatesTrue && !BanditrySettings.Instance.IsDeactivateModTrue)
            {
                BanditryPartyTemplates.Enable();
            }
            else
            {
                BanditryPartyTemplates.Disable();
            }

        }

        protected override void OnGameStart(Game game, IGameStarter gameStarter)
        {

            // Behaviors are added only to campaigns, not to other game types.
            if (game.GameType is Campaign)
            {
                var campaignStarter = (CampaignGameStarter) gameStarter;
                campaignStarter.AddBehavior(new BanditryMenuBehavior());
                campaignStarter.AddBehavior(new BanditryHideoutBehavior());
                campaignStarter.AddBehavior(new BanditryTownBehavior());
                // While the removal option is on, the stripping behavior is added alongside the
                // normal ones.
                if (BanditrySettings.Instance.IsDeactivateModTrue)
                {
                    campaignStarter.AddBehavior(new BanditryDeactivationBehavior());
                }
            }
        }

    }
}
