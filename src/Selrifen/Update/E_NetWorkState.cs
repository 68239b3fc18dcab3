/*
 * Network connection kinds with fixed values: none, WiFi and 4G.
 */
namespace Selrifen.Update
{
    public enum E_NetWorkState
    {
        No_Enable = 0,
        Net_WiFi = 1,
        Net_4G = 2,
    }
}
