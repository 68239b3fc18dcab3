/*
 * Sends Common code's messages to Unity's console through Debug.Log.
 */
namespace Common
{
    public static class UDebug
    {
        public static void Print(string message)
        {
            UnityEngine.Debug.Log(message);
        }
    }
}
