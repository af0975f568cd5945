/*
 * Sets up the map selection dialog for drawing the row-angle line, passing instructions, a 1024 by
 * 150 size and a true flag to the base constructor. It then posts a drawFieldRowAngle message with
 * the JSON-escaped field name to the page in the WebView2.
 */
using Microsoft.Web.WebView2.WinForms;

namespace Field_Time
{
    internal class AngleSelectionForm : MapSelectionForm
    {
        public AngleSelectionForm(WebView2 webView, String fieldName)
            : base(webView, fieldName, "Draw a line segment (two points) on the map to set the field row angle. After drawing, click 'Finish'.\n " +
                  "\rNote: If you draw more than two points, only the first two will be used.", new Size(1024, 150), true)
        {
            string json = "{" +
                "\"eventType\":\"drawFieldRowAngle\", " +
                $"\"id\":{Newtonsoft.Json.JsonConvert.ToString(fieldName)}" +
                "}";

            webView.CoreWebView2.PostWebMessageAsString(json);
        }
    }
}
