/*
 * Storage backends to choose from; Ini and Dictionary are aliases that share the values of INI and
 * XML.
 */
namespace ZenviRio.Managers
{
    public enum ManagerType
    {
        MANAGER_TYPE_XML,
        MANAGER_TYPE_REGISTRY,
        MANAGER_TYPE_MSACCESS,
        MANAGER_TYPE_INI,
        Ini = MANAGER_TYPE_INI,
        Dictionary = MANAGER_TYPE_XML
    }
}
