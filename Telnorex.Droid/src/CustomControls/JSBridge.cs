/*
 * Exposes a method named invokeAction to the page's JavaScript and passes each string the page
 * sends to the Forms element behind the renderer. The renderer is held only weakly, so the bridge
 * does not keep it alive; once it has been collected, calls from the page are dropped.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Util;
using Android.Webkit;
using Java.Interop;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Task = System.Threading.Tasks.Task;

namespace Telnorex.Droid.CustomControls
{
  public class JSBridge : Java.Lang.Object
  {
    private readonly WeakReference<MyHybridWebViewRenderer> hybridWebViewRenderer;

    public JSBridge(MyHybridWebViewRenderer hybridRenderer)
    {
      this.hybridWebViewRenderer = new WeakReference<MyHybridWebViewRenderer>(hybridRenderer);
    }

    /// <summary>
    /// On Android API 17 and later, scripts can call only methods that carry JavascriptInterface.
    /// </summary>
    [JavascriptInterface]
    [Export("invokeAction")]
    public void InvokeAction(string data)
    {
      MyHybridWebViewRenderer hybridRenderer;

      if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
      {
        hybridRenderer.Element.InvokeAction(data);
      }
    }
  }
}
