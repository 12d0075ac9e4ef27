/*
 * Shows plain text in an embedded browser as simple HTML: lines starting with tabs become nested
 * bullet lists, and all other lines become paragraphs. ConvertAndShowHtml writes a converted
 * document in one go. AddToWindow appends by rebuilding the whole document from the current body
 * plus newly converted text, falling back to ConvertAndShowHtml while no document exists. The
 * constructor and ResetText load about:blank so a document is there to write to. Waits for loading
 * pump the message loop on the calling thread, so these calls belong on the UI thread.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

namespace CommonInterfaces
{
    public class TextToHtmlWebControl : WebBrowser
    {
        /// <summary>
        /// Serializes AddToWindow calls that come from different threads.
        /// </summary>
        private Object windowlock = new Object();
        private IContainer components = null;
        // Mono's WebBrowser has no engine behind it: its ReadyState never leaves Uninitialized.
        private static readonly bool bNoEngine = Type.GetType("Mono.Runtime") != null;

        public TextToHtmlWebControl() 
        {
            InitializeComponent();
            Navigate("about:blank");
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Call the OnPaint method of the base class.
            base.OnPaint(pe);
        }

        //*****************************************************************
        //Document tag stuff
        //*****************************************************************
        private string ConvertTextWithDocumentTags(string stext)
        {

            string shtml = "";
            // Text without a newline is returned untouched, so a single line is treated as
            // ready-made HTML or bare text. With a newline, the result is a full document with the
            // same style block AddToWindow writes, so a style change has to be made in both
            // places.
            if (stext.Contains(Environment.NewLine))  //we added html text as well
            {
                string[] sLines = stext.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                shtml = "<html>";
                shtml += "<head>";
                shtml += "<style>";
                shtml += "p {margin-top: 0em; margin-bottom: 1em;}";
                shtml += "body {  font-family: \"verdana\"; font-size: 10px;  }";
                shtml += "</style>";
                shtml += "</head>";
                shtml += "<body>";

                int iLastIndent = 0;
                foreach (var sLine in sLines)
                {
                    // A line counts as list content only if its first character is a tab; its
                    // depth is the number of leading tabs.
                    if (sLine != "" && sLine[0] == '\t')
                    {
                        int iIndentCnt = 0;
                        for (int k = 0; k < sLine.Length; k++)
                        {
                            if (sLine[k] == '\t')
                                iIndentCnt++;
                            else
                                break;
                        }

                        string ssLine = sLine;

                        // Everything up to and including the first hyphen anywhere in the line is
                        // dropped, tabs included: "\t- item" gives " item", and "\tfoo-bar" gives
                        // "bar". A tabbed line without a hyphen keeps its tabs.
                        if (sLine.IndexOf('-') != -1)
                            ssLine = sLine.Remove(0, sLine.IndexOf('-') + 1);

                        // A deeper line opens one <ul>, a shallower one closes one </ul> per level
                        // dropped, and an untabbed line closes every open level before its
                        // paragraph. Tracing "\t- a", "\t\t- b", "c": a opens a list, b opens a
                        // nested one, and c closes two before <p>c</p>.
                        if (iLastIndent < iIndentCnt)
                        {
                            shtml += "<ul>";
                            shtml += "<li>" + ssLine + "</li>";
                        }
                        else if (iLastIndent > iIndentCnt)
                        {
                            for (int i = iIndentCnt; i < iLastIndent; i++)
                            {
                                shtml += "</ul>";
                            }
                            shtml += "<li>" + ssLine + "</li>";
                        }
                        else
                        {
                            shtml += "<li>" + ssLine + "</li>";
                        }

                        iLastIndent = iIndentCnt;
                    }
                    else
                    {
                        for (int i = 0; i < iLastIndent; i++)
                        {
                            shtml += "</ul>";
                        }
                        iLastIndent = 0;
                        // Line text is inserted without HTML encoding, so markup typed into the
                        // input is rendered; an empty line becomes an empty paragraph.
                        shtml += "<p>" + sLine + "</p>";
                    }
                }
                shtml += "</body>";
                shtml += "</html>";
            }
            else
            {
                shtml = stext;
            }

            return shtml;
        }

        //***************************************************************
        //Convert text to html
        //***************************************************************
        private string ConvertText(string stext)
        {
            string shtml = "";
            int iLastIndent = 0;

            // Produces the same body markup as the document variant, but without the html, head
            // and body wrapper, and it always splits, so single-line input also becomes a
            // paragraph or list item. Nesting depth starts at zero on each call, so a fragment
            // does not continue a list left open by earlier text.
            string[] sLines = stext.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (var sLine in sLines)
            {
                if (sLine != "" && sLine[0] == '\t')
                {
                    int iIndentCnt = 0;
                    for (int k = 0; k < sLine.Length; k++)
                    {
                        if (sLine[k] == '\t')
                            iIndentCnt++;
                        else
                            break;
                    }

                    string ssLine = sLine;

                    if (sLine.IndexOf('-') != -1)
                        ssLine = sLine.Remove(0, sLine.IndexOf('-') + 1);

                    if (iLastIndent < iIndentCnt)
                    {
                        shtml += "<ul>";
                        shtml += "<li>" + ssLine + "</li>";
                    }
                    else if (iLastIndent > iIndentCnt)
                    {
                        for (int i = iIndentCnt; i < iLastIndent; i++)
                        {
                            shtml += "</ul>";
                        }
                        shtml += "<li>" + ssLine + "</li>";
                    }
                    else
                    {
                        shtml += "<li>" + ssLine + "</li>";
                    }

                    iLastIndent = iIndentCnt;
                }
                else
                {
                    for (int i = 0; i < iLastIndent; i++)
                    {
                        shtml += "</ul>";
                    }
                    iLastIndent = 0;
                    shtml += "<p>" + sLine + "</p>";
                }
            }
            return shtml;
        }

        public void ConvertAndShowHtml(string stext)
        {
            // With no document yet, DocumentText loads the HTML as a new page; otherwise
            // Document.Write writes it into the existing document.
            string shtml = ConvertTextWithDocumentTags(stext);

            //add to document
            if (Document == null)
                DocumentText = shtml;
            else
                Document.Write(shtml);

            // Polls every 100 ms, letting Application.DoEvents process queued messages so the
            // browser can load, which also lets other UI events run before the method returns.
            // There is no timeout. On Mono the loop is skipped because of bNoEngine.
            while (!bNoEngine && ReadyState != WebBrowserReadyState.Complete &&
                   ReadyState != WebBrowserReadyState.Interactive)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
        }

        //*********************************************************************
        //Add the text. Input can have basic formatting like "\t" to virtually indent output
        //also, we will try some basic html as well
        //*********************************************************************
        public void AddToWindow(string sTextToAdd)
        {
            lock (windowlock)
            {
                try
                {
                    Console.WriteLine("Text to add: " + sTextToAdd);

                    // Until a document exists, the whole text, not just a fragment, goes through
                    // the full-document conversion.
                    if (Document == null)
                    {
                        ConvertAndShowHtml(sTextToAdd);
                        return;
                    }

                    string shtml = "";         //this will hold the new text that we first convert

                    shtml = ConvertText(sTextToAdd);
                    Console.WriteLine("Converted Text to add: " + shtml);

                    // The page is rebuilt on every call from the current body HTML plus the new
                    // fragment, wrapped in the same style block, and OpenNew(true) then replaces
                    // the old page without adding a history entry. Each append therefore rewrites
                    // everything shown so far.
                    string sDocHtml = "<html>";
                    sDocHtml += "<head>";
                    sDocHtml += "<style>";
                    sDocHtml += "p {  margin-top: 0em; margin-bottom: 1em;}";
                    sDocHtml += "body {  font-family: \"verdana\"; font-size: 10px; }";
                    sDocHtml += "</style>";
                    sDocHtml += "</head>";
                    sDocHtml += "<body>";
                    sDocHtml += Document.Body.InnerHtml;
                    sDocHtml += shtml;
                    sDocHtml += "</body>";
                    sDocHtml += "</html>";

                    //add to document and scroll to the bottom
                    Document.OpenNew(true);
                    Document.Write(sDocHtml);
                    // Scrolling to the body's full scroll height keeps the newest text in view.
                    Document.Window.ScrollTo(0, Document.Body.ScrollRectangle.Height);
                }
                catch (Exception ex)
                {
                    // Any failure, such as a null Body, is only written to the console; the caller
                    // gets no error.
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        //**********************************************************************
        //Clear this control
        //**********************************************************************
        public override void ResetText()
        {
            // Navigating to about:blank and then assigning DocumentText gives an empty body, and
            // the wait below returns once the browser reports the page interactive or complete.
            Navigate("about:blank");
            DocumentText = "<html><body></body></html>";

            while (!bNoEngine && ReadyState != WebBrowserReadyState.Complete &&
                   ReadyState != WebBrowserReadyState.Interactive)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Only changes the body background to white or grey; it does not touch the Enabled
        /// property or input. It needs a loaded document with a body, otherwise it throws
        /// NullReferenceException.
        /// </summary>
        public void Enable(bool enabled)
        {
            if (enabled)
            {
                Document.Body.SetAttribute("bgcolor", "#FFFFFF");
            }
            else
            {
                Document.Body.SetAttribute("bgcolor", "#808080");
            }
        }

        private void TextToHtmlWebControl_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(TextToHtmlWebControl_DocumentCompleted);
            ResumeLayout(false);
        }
    }
}
