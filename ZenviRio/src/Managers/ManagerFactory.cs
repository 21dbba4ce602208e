/*
 * Maps a ManagerType to a new, uninitialized storage manager, on which the caller must still run
 * an Init overload. The alias values fall into the same cases as the values they share. A type
 * without a case, such as MANAGER_TYPE_MSACCESS, throws NotImplementedException.
 */
using ZenviRio.Managers.Impl;
using System;

namespace ZenviRio.Managers
{
    internal class ManagerFactory
    {
        public static IManager CreateManager(ManagerType type, string appName)
        {
            switch (type) {
                case ManagerType.MANAGER_TYPE_XML:
                    return new XmlManager();
                case ManagerType.MANAGER_TYPE_REGISTRY:
                    return new RegistryManager();
                case ManagerType.MANAGER_TYPE_INI:
                    return new IniManager();
                default:
                    throw new NotImplementedException("Not implemented yet. - Please select another storage mechanism.");
            }
        }
    }
}
