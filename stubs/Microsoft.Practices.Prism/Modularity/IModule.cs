// Stand-in for Prism 4's IModule (Microsoft.Practices.Prism); not the real one.
namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}
