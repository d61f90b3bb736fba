// Stand-in for the maker's xCommons package: the host app's configuration, of which xAIService reads nothing.
namespace xCommons.Configurations
{
    public class XAppConfiguration
    {
    }
}
