/*
 * Shows a Forms MyHybridWebView in an Android WebView with JavaScript enabled. A JSBridge is
 * registered under the name jsBridge, and an invokeCSharpAction function is injected so that page
 * script can call back into C#. HTML reaches the view in two ways. The element's Uri string is
 * loaded directly as markup when the element is set, and content can be pushed later through the
 * element's LoadContentRequested event. Both loads are posted to the main thread and use the app's
 * asset folder as the default base URL.
 */
using System;
using Android.Graphics;
using Android.Util;
using Android.Webkit;
using Telnorex.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MyHybridWebView = Telnorex.CustomControls.MyHybridWebView;

[assembly: ExportRenderer(typeof(MyHybridWebView), typeof(Telnorex.Droid.CustomControls.MyHybridWebViewRenderer))]

namespace Telnorex.Droid.CustomControls
{
  public class MyHybridWebViewRenderer : ViewRenderer<MyHybridWebView, Android.Webkit.WebView>
  {
      /// <summary>
      /// Defines a page-level function that passes its argument to the object registered as
      /// jsBridge.
      /// </summary>
      const string JavaScriptFunction = @"function invokeCSharpAction(data){jsBridge.invokeAction(data);}";

      protected override void OnElementChanged(ElementChangedEventArgs<MyHybridWebView> e)
      {
          base.OnElementChanged(e);

          if (Control == null)
          {
              var webView = new Android.Webkit.WebView(Forms.Context);
              webView.Settings.JavaScriptEnabled = true;
              SetNativeControl(webView);
          }
          // When Uri is set, the bridge and the function are in place before the markup load is
          // posted.
          var uri = Element?.Uri;
          if (!string.IsNullOrEmpty(uri))
          {
              Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
              InjectJS(JavaScriptFunction);
              LoadContent(uri);
          }

          // Detaches from the old element by removing the bridge, calling its Cleanup and
          // unhooking the load handler, so that element no longer drives this view.
          if (e.OldElement != null)
          {
              Control.RemoveJavascriptInterface("jsBridge");
              var hybridWebView = e.OldElement;
              hybridWebView.Cleanup();
              hybridWebView.LoadContentRequested -= LoadContentRequested;
          }

          if (e.NewElement != null)
          {
              Element.LoadContentRequested += LoadContentRequested;
              Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
              InjectJS(JavaScriptFunction);
          }
      }

      void LoadContentRequested(object sender, MyHybridWebView.LoadContentEventArgs loadContentEventArgs)
      {
          if (Control != null)
          {
             // When BaseUri is null, the base falls back to the bundled asset folder, so relative
             // links in the HTML resolve against the app's assets.
             var baseUri = loadContentEventArgs.BaseUri ?? "file:///android_asset/";

              Device.BeginInvokeOnMainThread(() =>
              {
                  Control.LoadDataWithBaseURL(baseUri, loadContentEventArgs.Content, "text/html", "UTF-8", null);
              });
             
          }
      }

      public  void LoadContent(string htmlContent)
      {
          if (Control != null)
          {
              // Only an exact empty string is skipped here; OnElementChanged already filters out
              // null and empty values before it calls this.
              if (htmlContent != "")
              {
                  // Control is checked again inside the lambda because the posted work runs later,
                  // when the view may already be gone.
                  Device.BeginInvokeOnMainThread(() => Control?.LoadDataWithBaseURL("file:///android_asset/", htmlContent, "text/html", "UTF-8", null));
              }
          }
      }

      void InjectJS(string script)
      {
          if (Control != null)
          {
              // A javascript: URL runs the script against whatever page is loaded at that moment.
              Control.LoadUrl(string.Format("javascript: {0}", script));
          }
      }
    }
}
