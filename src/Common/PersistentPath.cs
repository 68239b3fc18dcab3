/*
 * Gives Common code Unity's persistent data path through one property.
 */
namespace Common
{
    public static class PersistentPath
    {
        public static string persistentDataPath { get { return UnityEngine.Application.persistentDataPath; } }
    }
}
