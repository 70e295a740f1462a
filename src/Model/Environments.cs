/*
 * Chooses which Configuration preset ClientFactory.Prepare applies.
 */
namespace TelroVo.OneClick.Connector.Model
{
    public enum Environments
    {
        Local,
        Test,
        Staging,
        Live
    }
}
