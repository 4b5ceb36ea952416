/*
 * Registers the two data classes, and string-keyed dictionaries of them, with the save system so
 * that campaign saves can store and restore them.
 */
using Banditry.Data;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;

namespace Banditry.SaveSystem
{
    internal class BanditryDataSaveDefiner : SaveableTypeDefiner
    {
        private const int saveBaseId = 358923857;
        public BanditryDataSaveDefiner() : base(saveBaseId)
        {
        }

        protected override void DefineClassTypes()
        {
            AddClassDefinition(typeof(HideoutData), saveBaseId);
            // HideoutData takes the base ID itself and TownData the next value, so the two class
            // IDs stay distinct.
            AddClassDefinition(typeof(TownData), 358923858);
        }

        protected override void DefineContainerDefinitions()
        {
            ConstructContainerDefinition(typeof(Dictionary<string, HideoutData>));
            ConstructContainerDefinition(typeof(Dictionary<string, TownData>));
        }
    }
}
