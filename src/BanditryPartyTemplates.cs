/*
 * Turns the mod's party template XML on or off by renaming it inside the module's ModuleData
 * folder. The folder is found from the running assembly's location, two levels above the folder
 * that holds it. IsEnabled and IsDisabled check which of the two names exists. Enable and Disable
 * rename the file between the two names and show a red in-game error when neither name is present.
 * Main calls one of them before the first module screen is set.
 */
using System;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.SaveSystem;

namespace Banditry
{
    class BanditryPartyTemplates
    {
        /// <summary>
        /// When the file already has the disabled name, nothing happens; the error shows only if
        /// neither name exists or the rename throws.
        /// </summary>
        public static void Disable()
        {
            if (IsEnabled())
            {
                try
                {
                    // A missing folder or file makes the [0] index throw, and the catch below
                    // turns that into the message.
                    var enabledFile = System.IO.Directory.GetParent(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath).Parent.Parent.GetDirectories("ModuleData")[0].GetFiles("BanditryPartyTemplates.xml")[0];
                    enabledFile.MoveTo(enabledFile.FullName.Replace("BanditryPartyTemplates", "BanditryPartyTemplates_disabled"));
                }
                catch
                {
                    InformationManager.DisplayMessage(new InformationMessage("Error: Couldn't find BanditryPartyTemplates file! Did you delete or rename it?", Color.FromUint(0xcc0000)));
                }
            }
            else
            {
                if (!IsDisabled())
                {
                    InformationManager.DisplayMessage(new InformationMessage("Error: Couldn't find BanditryPartyTemplates file! Did you delete or rename it?", Color.FromUint(0xcc0000)));
                }
            }
        }

        /// <summary>
        /// Mirrors Disable: it renames the disabled file back, does nothing when the file is
        /// already enabled, and reports an error only when neither name is found or the rename
        /// fails.
        /// </summary>
        public static void Enable()
        {
            if (IsDisabled())
            {
                try
                {
                    var disabledFile = System.IO.Directory.GetParent(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath).Parent.Parent.GetDirectories("ModuleData")[0].GetFiles("BanditryPartyTemplates_disabled.xml")[0];
                    disabledFile.MoveTo(disabledFile.FullName.Replace("BanditryPartyTemplates_disabled", "BanditryPartyTemplates"));
                }
                catch
                {
                    InformationManager.DisplayMessage(new InformationMessage("Error: Couldn't find BanditryPartyTemplates_disabled file! Did you delete or rename it?", Color.FromUint(0xcc0000)));
                }
            }
            else
            {
                if (!IsEnabled())
                {
                    InformationManager.DisplayMessage(new InformationMessage("Error: Couldn't find BanditryPartyTemplates_disabled file! Did you delete or rename it?", Color.FromUint(0xcc0000)));
                }
            }
        }

        /// <summary>
        /// Checks existence by exception: GetFiles returns an empty array for a missing file, so
        /// the index throws and the result is false; any other failure on the way, such as a
        /// missing ModuleData folder, also gives false.
        /// </summary>
        public static bool IsEnabled()
        {
            try
            {
                var enabledFile = System.IO.Directory.GetParent(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath).Parent.Parent.GetDirectories("ModuleData")[0].GetFiles("BanditryPartyTemplates.xml")[0];
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsDisabled()
        {
            try
            {
                var disabledFile = System.IO.Directory.GetParent(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath).Parent.Parent.GetDirectories("ModuleData")[0].GetFiles("BanditryPartyTemplates_disabled.xml")[0];
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
