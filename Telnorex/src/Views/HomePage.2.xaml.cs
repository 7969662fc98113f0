using SlideOverKit;

namespace Telnorex.Views
{
    public partial class HomePage : MenuContainerPage
    {
    }
}
