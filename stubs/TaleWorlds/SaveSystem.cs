// Stand-in for the game's save system (TaleWorlds.SaveSystem): the type definitions that the module declares.
using System;
using System.Collections.Generic;

namespace TaleWorlds.SaveSystem
{
    public abstract class SaveableTypeDefiner
    {
        private readonly HashSet<Type> _definedTypes = new HashSet<Type>();

        protected SaveableTypeDefiner(int saveBaseId)
        {
        }

        protected virtual void DefineClassTypes()
        {
        }

        protected virtual void DefineContainerDefinitions()
        {
        }

        protected void AddClassDefinition(Type type, int saveId)
        {
            _definedTypes.Add(type);
        }

        protected void ConstructContainerDefinition(Type type)
        {
            _definedTypes.Add(type);
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SaveablePropertyAttribute : Attribute
    {
        public int LocalSaveId { get; }

        public SaveablePropertyAttribute(int localSaveId)
        {
            LocalSaveId = localSaveId;
        }
    }
}
