/*
 * Registers an Android platform effect named SwitchOrange in resolution group Telnorex, so shared
 * code resolves the effect ID Telnorex.SwitchOrange to this class.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Telnorex.Droid.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Telnorex")]
[assembly: ExportEffect(typeof(SwitchOrange), "SwitchOrange")]
namespace Telnorex.Droid.CustomControls
{
  public class SwitchOrange : Xamarin.Forms.Platform.Android.PlatformEffect
  {
    protected override void OnAttached()
    {
    }

    protected override void OnDetached()
    {}

  }
}
