using Briberen.Core.Wpf.Wpf;
using navonline.core.Http;

namespace navonline.wpf.Viewmodels
{
    /// <summary>
    /// The program's version and the API address in use.
    /// </summary>
    public class InfoWindowViewModel : ViewModelBase
    {
        public string Version { get; } = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public string Api { get; } = HttpUtil.api;
    }
}
