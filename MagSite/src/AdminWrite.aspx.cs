/*
 * Runs the admin editing page for one content entry, and the editing always happens on a draft
 * held by DraftManager. Page_Load handles a request without an id by reserving a new draft id, and
 * an id of existing content by making a duplicated draft; both cases redirect back here with that
 * draft id before any control is loaded. On each later request whose id is a draft id, Page_Unload
 * writes the form back into the draft, and validation does the same before it checks input and
 * renders a preview into LabelPreview, which is also the page's message area. ButtonWrite_Click
 * moves the draft into the content list under a final id, sends report mails and redirects; the
 * other handlers manage attached files, trackback URL lists, conversion to XHTML and a paged
 * product search.
 */
namespace MagSite
{
    using MagSiteLib;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Profile;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml;
    using System.Xml.Linq;
    using Authorization = MagSiteLib.Authorization;

    /// <summary>
    /// The page keeps little state of its own between requests: handlingItemID and keyword are
    /// rebuilt in Page_Load on every request from the id query parameter and the draft it names.
    /// </summary>
    public class AdminWrite : Page, IRequiresSessionState
    {
        /// <summary>
        /// Page_Load replaces both values with the stylesheet URI and map key of the keyword's
        /// section definition on every request that reaches a draft id; the defaults stay only when
        /// Page_Load redirects before that point.
        /// </summary>
        public string CssUrl = "default.css";
        public string GoogleMapsKey = "";

        protected Label LabelPreview;
        protected Label LabelKeyword;
        protected TextBox TextBoxYear;
        protected TextBox TextBoxMonth;
        protected TextBox TextBoxDay;
        protected TextBox TextBoxHour;
        protected TextBox TextBoxMinute;
        protected TextBox TextBoxSecond;
        protected TextBox TextBoxTitle;
        protected DropDownList DropDownListBodyType;
        protected Button ButtonPreview2;
        protected Button ButtonFixParams;
        protected Button ButtonToXhtml;
        protected Button ButtonSaveDraft;
        protected Button ButtonDispose;
        protected TextBox TextBoxBody;
        protected Button ButtonPreview;
        protected Button ButtonWrite;
        protected Label LabelSupplyMessage;
        protected DropDownList DropDownListPeruSearchIndex;
        protected TextBox TextBoxPeruSearchKeyword;
        protected Button ButtonPeruSearchKW;
        protected TextBox TextBoxCurrentSearchPage;
        protected Button ButtonPeruSearchContinue;
        protected TextBox TextBoxFileTitle;
        protected HtmlInputFile FileUpload;
        protected Button ButtonSendFile;
        protected ListBox ListBoxFiles;
        protected Button ButtonFileDelete;
        protected TextBox TextBoxFileNewName;
        protected Button ButtonChangeNameOfFile;
        protected Label LabelPeruMenu;
        protected Label LabelPeruCode1;
        protected TextBox PeruAsin1;
        protected Label LabelPeruCode2;
        protected TextBox PeruAsin2;
        protected Label LabelPeruCode3;
        protected TextBox PeruAsin3;
        protected Label LabelPeruCode4;
        protected TextBox PeruAsin4;
        protected Label LabelPeruCode5;
        protected TextBox PeruAsin5;
        protected Label LabelPeruCode6;
        protected TextBox PeruAsin6;
        protected Label LabelPeruCode7;
        protected TextBox PeruAsin7;
        protected Label LabelPeruCode8;
        protected TextBox PeruAsin8;
        protected Label LabelPeruCode9;
        protected TextBox PeruAsin9;
        protected Label LabelPeruCode10;
        protected TextBox PeruAsin10;
        protected Label LabelPeruCode11;
        protected TextBox PeruAsin11;
        protected Label LabelPeruCode12;
        protected TextBox PeruAsin12;
        protected Label LabelPeruCode13;
        protected TextBox PeruAsin13;
        protected Label LabelPeruCode14;
        protected TextBox PeruAsin14;
        protected Label LabelPeruCode15;
        protected TextBox PeruAsin15;
        protected Label LabelPeruCode16;
        protected TextBox PeruAsin16;
        protected Panel PanelPeruMenu;
        protected TextBox TextBoxWaitingTrackBacks;
        protected ListBox ListboxPendingTrackBacks;
        protected Button ButtonDeletePendingTrackBack;
        protected Button ButtonResendPendingTrackBack;
        protected ListBox ListboxAlreadySentTrackBacks;
        protected HtmlForm Form1;

        /// <summary>
        /// Casts the request's profile to DefaultProfile; an explicit cast like this throws
        /// InvalidCastException if the configured profile is of another type.
        /// </summary>
        protected DefaultProfile Profile
        {
            get
            {
                return (DefaultProfile)this.Context.Profile;
            }
        }
        protected HttpApplication ApplicationInstance
        {
            get
            {
                return this.Context.ApplicationInstance;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // 必要なデザイナ サポート コードです。
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {

        }

        /// <summary>
        /// initializeUpload puts this placeholder into the file description box, and
        /// ButtonSendFile_Click treats a trimmed box equal to it as if no description had been
        /// entered.
        /// </summary>
        private const string fileTitleRequestMessage = "(これからアップロードするファイルの説明を入力して下さい [必須])";

        /// <summary>
        /// Returns the 16 ASIN boxes in a fixed order, so that index i matches item.PeruAsin[i]
        /// when onFirstPageLoaded fills them and also gives the order in which
        /// updateItemWithoutAttachedFiles reads them back. A new array is built on each call.
        /// </summary>
        private TextBox[] peruAsins()
        {
            return new TextBox[]{PeruAsin1, 
                PeruAsin2, 
                PeruAsin3, 
                PeruAsin4, 
                PeruAsin5, 
                PeruAsin6, 
                PeruAsin7, 
                PeruAsin8, 
                PeruAsin9, 
                PeruAsin10, 
                PeruAsin11, 
                PeruAsin12, 
                PeruAsin13, 
                PeruAsin14, 
                PeruAsin15, 
                PeruAsin16};
        }

        /// <summary>
        /// Keyword of the draft being edited. It stays NoKeyword until Page_Load reads it from the
        /// draft, and it is then used by the redirects, the preview and the report mails.
        /// </summary>
        private FullKeyword keyword = FullKeyword.NoKeyword;

        /// <summary>
        /// Id of the draft being edited, parsed from the request each time. The write and dispose
        /// handlers set it back to NoItem once the draft is used up or removed; Page_Unload and the
        /// error path of the write handler test that value.
        /// </summary>
        private ItemID handlingItemID = ItemID.NoItem;

        /// <summary>
        /// True while a duplicate of existing content is being edited. It stays true after a
        /// rewrite because revisionWritten keeps that fact once handlingItemID has been cleared; a
        /// new entry gives false.
        /// </summary>
        private bool editMode
        {
            get
            {
                return handlingItemID.IsDuplicatedDraftItemID() || revisionWritten;
            }
        }

        // 書き込みでhandlingItemIDを消した後も、更新だったことをメールに伝える
        private bool revisionWritten = false;

        // Preview related methods

        private void setMessage(String partialTag, String message)
        {
            // Puts each line of message into its own paragraph, with partialTag added inside the
            // opening tag and the line text HTML-encoded; for example, two lines sent with the
            // error tag become two paragraphs of class error. The result replaces LabelPreview
            // instead of adding to it, so only the latest message shows, and an empty message
            // clears the label.
            StringBuilder textToAppend = new StringBuilder();

            StringReader reader = new StringReader(message);
            while (true)
            {
                String line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }
                textToAppend.Append("<p");
                textToAppend.Append(partialTag);
                textToAppend.Append(">");
                textToAppend.Append(HttpUtility.HtmlEncode(line));
                textToAppend.Append("</p>\r\n");
            }
            LabelPreview.Text = textToAppend.ToString();
        }

        /// <summary>
        /// Error messages get the error class in their paragraphs and normal messages get none;
        /// apart from that, both go through setMessage in the same way.
        /// </summary>
        private void setErrorMessage(String s)
        {
            setMessage(" class=\"error\"", s);
        }

        private void setNormalMessage(String s)
        {
            setMessage("", s);
        }

        private EBodyType getBodyType()
        {
            // Maps the dropdown value to a body type, and any other value throws
            // ApplicationException. XhtmlByText never comes out of this method: onFirstPageLoaded
            // shows it as XHTML, so saving it again stores XhtmlFragment.
            switch (DropDownListBodyType.SelectedValue) {
                case "PlaneText":
                    return EBodyType.PlaneText;

                case "MagML":
                    return EBodyType.MagML;

                case "XHTML":
                    return EBodyType.XhtmlFragment;
            }
            throw new ApplicationException(DropDownListBodyType.SelectedValue + "は解釈できない本文型です。");
        }

        /// <summary>
        /// Parses s and checks that it lies in the inclusive range min to max. A non-numeric string
        /// and an out-of-range number both end as FormatException with the same message, which
        /// names label and the range; for example, "13" for the month with range 1 to 12 fails the
        /// range check.
        /// </summary>
        private int getIntegerValue(String s, int min, int max, String label)
        {
            int value;

            try
            {
                value = int.Parse(s);
            }
            catch (FormatException ex)
            {
                throw new FormatException(label + "は" + min.ToString() + "以上、" + max.ToString() + "以下の整数でなければなりません。", ex);
            }
            if (value < min || value > max)
            {
                throw new FormatException(label + "は" + min.ToString() + "以上、" + max.ToString() + "以下の整数でなければなりません。");
            }
            return value;
        }

        /// <summary>
        /// 管理メインページに移る。
        /// </summary>
        private void redirectToAdminMainPage()
        {
            // Redirects using the current keyword. After the write or dispose buttons have cleared
            // handlingItemID, this keyword still tells the main page which section to show.
            Response.Redirect(WriteLib.BuildUrlToAdminMainPage(keyword));
        }

        /// <summary>
        /// トラックバック送信手続きに移る。
        /// 注: 管理メインページのURLを含めたいが文字数が増えてしまうためキーワード指定をはぶいている。
        ///     管理メインページにredirectされるときにトラックバック先送信言及リストを取り出しに行き、
        ///     その中に宛先URLがあるかどうかでキーワードを取得する。
        ///     もしもすれ違いが起きうるなら回避しなければならないけれどまず無いでしょう。
        /// </summary>
        /// <param name="targetItemID"></param>
        private void redirectToSendingTrackBackProcedure(ItemID targetItemID)
        {
            Response.Redirect("AdminFn.aspx?fn=tbwait&id=" + targetItemID.ID);
        }

        /// <summary>
        /// Ranges are checked field by field; the day is checked against the days of the given
        /// month, so 31 February is a FormatException too.
        /// </summary>
        private DateTime getDateTime()
        {
            // The year is checked first and the month second, because the day's upper bound comes
            // from DateTime.DaysInMonth(year, month); for year 2023 and month 2 the day must be 1
            // to 28. Checking stops at the first field that fails, with that field's
            // FormatException.
            int year = getIntegerValue(TextBoxYear.Text, 2, 9999, "年");
            int month = getIntegerValue(TextBoxMonth.Text, 1, 12, "月");
            int day = getIntegerValue(TextBoxDay.Text, 1, DateTime.DaysInMonth(year, month), "日");
            int hour = getIntegerValue(TextBoxHour.Text, 0, 23, "時");
            int minute = getIntegerValue(TextBoxMinute.Text, 0, 59, "分");
            int second = getIntegerValue(TextBoxSecond.Text, 0, 59, "秒");

            return new DateTime(year, month, day, hour, minute, second);
        }

        private void setDateTimeFields()
        {
            // All six fields are filled from a single reading of local time, so every part comes
            // from the same instant.
            DateTime now = System.DateTime.Now;
            TextBoxYear.Text = now.Year.ToString();
            TextBoxMonth.Text = now.Month.ToString();
            TextBoxDay.Text = now.Day.ToString();
            TextBoxHour.Text = now.Hour.ToString();
            TextBoxMinute.Text = now.Minute.ToString();
            TextBoxSecond.Text = now.Second.ToString();
        }

        // File upload related methods

        private int allocateNewFileNumber()
        {
            // Reads the numbers back from the list box entries, which updateListBoxFiles fills
            // from each attached file's ToString. The result is the largest parsed number plus
            // one, so entries numbered 1, 2 and 5 give 6 and an empty list gives 1; entries that
            // ParseNumber rejects with InvalidOperationException are skipped.
            int maxNumber = 0;

            foreach (ListItem e in ListBoxFiles.Items)
            {
                try
                {
                    if (maxNumber < Item.AttachedFile.ParseNumber(e.Text))
                    {
                        maxNumber = Item.AttachedFile.ParseNumber(e.Text);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            return maxNumber + 1;
        }

        // Validation related methods

        private bool isInvalidChar(char ch)
        {
            // CR, LF and tab are allowed. Every other character below U+0020 counts as invalid,
            // and so does anything from U+FFFD to U+FFFF; so U+0001 and U+FFFE are flagged while
            // ordinary text is not.
            if ((ch == '\r') || (ch == '\n') || (ch == '\t'))
            {
                return false;
            }
            if (ch < ' ')
            {
                return true;
            }
            if (0xfffd <= ch && ch <= 0xffff)
            {
                return true;
            }
            return false;
        }

        private bool fixControlCode(TextBox textbox, String title)
        {
            // Returns false and leaves the box alone when it holds no invalid character. Otherwise
            // it rewrites the box with each invalid character turned into a space, reports every
            // replacement through setErrorMessage and returns true. Callers stop at that point, so
            // the user sees the changed text and the message before submitting again.
            String inputText = textbox.Text;

            bool existsInvalidChar = false;
            foreach (char ch in inputText)
            {
                if (isInvalidChar(ch))
                {
                    existsInvalidChar = true;
                    break;
                }
            }

            if (!existsInvalidChar)
            {
                return false;
            }

            // 本文から制御コードを排除して警告を表示
            StringBuilder errorMessages = new StringBuilder();
            errorMessages.AppendFormat("{0}の制御文字を空白文字に置き換えました。(注: 以下の文字数の表記は目安です)\r\n", title);

            StringBuilder sb = new StringBuilder();
            // The format {1,8:x4} prints the character code as at least four hex digits,
            // right-aligned in eight columns; U+0001 therefore shows as 0001 after four spaces.
            foreach (char ch in inputText)
            {
                if (isInvalidChar(ch))
                {
                    // The position printed counts UTF-16 code units from 1, which is why the message
                    // calls the counts approximate.
                    errorMessages.AppendFormat("{0,1}文字目の{1,8:x4}を半角空白文字に置き換えました。\r\n", sb.Length + 1, (int)ch);
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(ch);
                }
            }
            textbox.Text = sb.ToString();
            setErrorMessage(errorMessages.ToString());

            return true;
        }

        private void updateAdditionalTitle(Item item) {
            // Recomputes the extra title from the item and from the associate ID of the section
            // that belongs to the item's keyword. Only the MagML path of
            // updateItemWithoutAttachedFiles calls it.
            SectionDef sectionDef = SectionDefManager.GetSectionDef(item.Keyword);
            item.AdditionalTitle = WriteLib.GetAdditionalTitle(item, sectionDef.PeruAssociateID);
        }

        private bool validation()
        {
            // The form is saved into the draft before any check, so the draft holds the typed text
            // even when a check below fails. handlingItemID is passed because a preview does not
            // yet fix the final id.
            updateItemWithoutAttachedFiles(handlingItemID);

            // Only XHTML bodies need an explicit title; for other body types the first line of the
            // body may become the title further down.
            if (getBodyType() == EBodyType.XhtmlFragment && TextBoxTitle.Text.Trim().Length == 0)
            {
                setErrorMessage("タイトルが入力されていません。");
                return false;
            }

            if (TextBoxBody.Text.Trim().Length == 0)
            {
                setErrorMessage("本文が入力されていません。");
                return false;
            }

            // Each fixControlCode call that rewrites a box ends validation, so the preview is
            // built only from input without invalid characters. The title, the body, the trackback
            // box and then each ASIN box are checked in that order, one at a time.
            if (fixControlCode(TextBoxTitle, "タイトル"))
            {
                return false;
            }

            if (fixControlCode(TextBoxBody, "本文"))
            {
                return false;
            }

            if (fixControlCode(TextBoxWaitingTrackBacks, "トラックバック送信対象となるトラックバックURL"))
            {
                return false;
            }

            foreach (TextBox e in peruAsins())
            {
                if (fixControlCode(e, "ASINコード"))
                {
                    return false;
                }
            }
            // Note: After passed this step, validations of PeruAsins will be completed. Should NOT check PeruAsins.

            if (getBodyType() == EBodyType.XhtmlFragment)
            {
                // 形式がXhtmlなら、XML パース可能な状態に保つ (出力は独力、読み込みはXmlDocument の処理に任せる)。
                try
                {
                    // The body is wrapped in an opening and closing div element when it does not
                    // already start and end with one, and the result must then load as XML. The
                    // wrapping is written back into the box; on a parse error, the parser's
                    // message is shown and validation fails.
                    if (!TextBoxBody.Text.Trim().StartsWith("<div>"))
                    {
                        TextBoxBody.Text = "<div>" + TextBoxBody.Text;
                    }
                    if (!TextBoxBody.Text.Trim().EndsWith("</div>"))
                    {
                        TextBoxBody.Text = TextBoxBody.Text + "</div>";
                    }

                    XmlDocument document = new XmlDocument();
                    document.LoadXml(TextBoxBody.Text);
                }
                catch (XmlException ex)
                {
                    setErrorMessage(ex.Message);
                    return false;
                }
            }

            bool valid = true;

            try
            {
                // Earlier messages are cleared here, so only a MagML error, if there is one, and
                // the preview appear afterwards.
                LabelPreview.Text = "";

                // The draft is read again only for its attached files, its additional title and
                // its ASINs; the subject and body come from the boxes.
                Item item = DraftManager.GetItem(handlingItemID);

                String newBody = TextBoxBody.Text;
                String newSubject = TextBoxTitle.Text;
                EBodyType newBodyType = getBodyType();

                // タイトルが入力されておらず、かつ、文字列（本文）先頭タグの直後に改行があればタイトルとして用いる。
                if (newSubject.Trim().Length == 0 && newBodyType != EBodyType.MagML && !newBody.StartsWith("$$asinr"))
                {
                    StringReader reader = new StringReader(newBody);
                    newSubject = reader.ReadLine();
                    newBody = reader.ReadToEnd();
                }

                // MagMLを本文形式とする場合はXHTMLに変換してプレビューする
                if (newBodyType == EBodyType.MagML)
                {
                    // MagML is compiled here only for display, with the draft id used for file
                    // links. A compile error makes the result false, but the rendered preview is
                    // still appended after the error message.
                    MagAttachedFileInformations fileInformations = new MagAttachedFileInformations(handlingItemID, item.AttachedFiles);
                    MagML magml = new MagML();
                    magml.Compile(newBody, fileInformations, false, true);
                    newBody = magml.RenderedBody;

                    newBodyType = EBodyType.XhtmlFragment;
                    valid = !magml.EncountedError;
                    if (magml.EncountedError)
                    {
                        setErrorMessage("MagMLの記述エラーが検出されました。このコンテンツを書き込むことはできません。");
                    }
                }

                // getDateTime raises the FormatException caught below when a date field is out of
                // range, so a bad date blocks both the preview and the write.
                LabelPreview.Text += WriteLib.BuildPreviewXhtmlFragment(handlingItemID, WriteLib.BuildSubject(newSubject, item.AdditionalTitle), getDateTime(), keyword, newBody, item.AttachedFiles, item.AllPeruAsin, newBodyType == EBodyType.XhtmlFragment);
            }
            catch (FormatException ex)
            {
                setErrorMessage(ex.Message);
                return false;
            }

            return valid;
        }

        private void textboxWaitingTrackBacksIntoItem(Item item)
        {
            // Replaces the item's waiting URLs with the lines of the box, each trimmed, with blank
            // lines dropped and the order of the lines kept.
            StringReader reader = new StringReader(TextBoxWaitingTrackBacks.Text);
            item.ClearWaitingTrackBackUrls();
            while (true)
            {
                String line = reader.ReadLine();
                if (line == null)
                {
                    return;
                }
                if (line.Trim().Length > 0)
                {
                    item.AddWaitingTrackBackUrl(line.Trim());
                }
            }
        }

        private void updateItemWithoutAttachedFiles(ItemID targetNewItemID)
        {
            // Copies the form into the draft named by handlingItemID. targetNewItemID is used only
            // to build MagML file links, so during a write the links are built for the id the
            // content is about to get. Attached files are not touched here; only the file handlers
            // change them.
            Item item = DraftManager.GetItem(handlingItemID);

            // The draft Item is locked while it is updated.
            lock (item)
            {
                item.BodyType = getBodyType();
                item.Body = TextBoxBody.Text;
                item.Subject = TextBoxTitle.Text;

                // タイトルが入力されておらず、かつ、文字列先頭タグの直後に改行があればタイトルとして用いる。
                // MagML の場合には特殊、asinr の場合には例外
                if (item.Subject.Trim().Length == 0 && item.BodyType != EBodyType.MagML && !item.Body.StartsWith("$$asinr"))
                {
                    StringReader reader = new StringReader(item.Body);
                    item.Subject = reader.ReadLine();
                    item.Body = reader.ReadToEnd();
                }

                // ASINs are rebuilt from the non-blank boxes in order, each converted by
                // Isbn.ConvertTo10, so clearing a box also removes its code from the item.
                item.PeruAsin.Clear();
                foreach (TextBox e in peruAsins())
                {
                    if (e.Text.Trim().Length > 0)
                    {
                        item.PeruAsin.Add(Isbn.ConvertTo10(e.Text.Trim()));
                    }
                }

                // MagMLを本文形式とする場合。
                if (item.BodyType == EBodyType.MagML)
                {
                    MagAttachedFileInformations fileInformations = new MagAttachedFileInformations(targetNewItemID, item.AttachedFiles);
                    MagML magml = new MagML();
                    // Unlike the preview compile in validation, this call passes three arguments;
                    // its output is stored as the rendered body, together with the render time and
                    // the renderer name.
                    magml.Compile(item.Body, fileInformations, false);
                    item.RenderedBody = magml.RenderedBody;
                    item.RenderedDate = DateTime.Now;
                    item.RendererName = "MagML Renderer 0.01 (MagSite1 0.92)";

                    // For MagML the categories come from the compiled source; for other body types
                    // an empty list is passed instead.
                    item.SetCategoryNames(WriteLib.CreateCategoryFullList(item, magml.Categories));

                    item.EmbeddedPeruAsin.Clear();
                    item.RepresentPeruAsin.Clear();
                    foreach (string isbn in magml.EmbeddedAsins)
                    {
                        item.EmbeddedPeruAsin.Add(Isbn.ConvertTo10(isbn));
                    }
                    foreach (string isbn in magml.RepresentAsins)
                    {
                        item.RepresentPeruAsin.Add(Isbn.ConvertTo10(isbn));
                    }

                    updateAdditionalTitle(item);
                }
                else { // but NOT MagML
                    // Non-MagML items keep no rendered body, and the render date is set to
                    // DateTime's minimum value.
                    item.RenderedBody = "";
                    item.RenderedDate = new DateTime(0);  // minimum value
                    item.RendererName = "";

                    item.SetCategoryNames(WriteLib.CreateCategoryFullList(item, new ArrayList()));

                    item.EmbeddedPeruAsin.Clear();
                    item.RepresentPeruAsin.Clear();
                }

                // Waiting trackback URLs are taken from the box on every save, so edits to that
                // box persist with the draft.
                textboxWaitingTrackBacksIntoItem(item);

                // Update is called while the lock is still held, so the stored draft gets all the
                // fields set above together.
                item.Update();
            }
        }

        private void initializeUpload()
        {
            TextBoxFileTitle.Text = fileTitleRequestMessage;
        }

        private void updateListBoxFiles()
        {
            // Fills the file list from the draft while holding its lock. The entries are the
            // files' ToString text, which the delete and rename handlers and allocateNewFileNumber
            // parse back into numbers.
            Item item = DraftManager.GetItem(handlingItemID);

            lock (item)
            {
                ListBoxFiles.Items.Clear();
                foreach (Item.AttachedFile e in item.AttachedFiles)
                {
                    ListBoxFiles.Items.Add(e.ToString());
                }
            }
        }

        private void updateListboxPendingTrackBacks()
        {
            // Both trackback lists are display-only copies, rebuilt from the draft; only the
            // handlers below change the pending list.
            Item item = DraftManager.GetItem(handlingItemID);

            lock (item)
            {
                ListboxPendingTrackBacks.Items.Clear();
                foreach (string e in item.GetPendingTrackBackUrls())
                {
                    ListboxPendingTrackBacks.Items.Add(e);
                }
            }
        }

        private void updateListboxAlreadySentTrackBacks()
        {
            Item item = DraftManager.GetItem(handlingItemID);

            lock (item)
            {
                ListboxAlreadySentTrackBacks.Items.Clear();
                foreach (string e in item.GetAlreadySentTrackBackUrls())
                {
                    ListboxAlreadySentTrackBacks.Items.Add(e);
                }
            }
        }

        private void updateTextBoxWaitingTrackBacks(Item item)
        {
            // Writes each waiting URL on its own line ending in CRLF. This is the reverse of
            // textboxWaitingTrackBacksIntoItem, except that it does no trimming and has no blank
            // lines to drop.
            StringBuilder sb = new StringBuilder();
            foreach (string url in item.GetWaitingTrackBackUrls())
            {
                sb.Append(url);
                sb.Append("\r\n");
            }
            TextBoxWaitingTrackBacks.Text = sb.ToString();
        }

        private void updatePeruSearchIndex()
        {
            // Fills the search index dropdown from the trimmed, non-blank lines of
            // PeruSearchUtil's index text; this runs only on the first load.
            DropDownListPeruSearchIndex.Items.Clear();

            StringReader sr = new StringReader(PeruSearchUtil.GetPeruSearchIndexes());
            while (true)
            {
                String line = sr.ReadLine();
                if (line == null)
                {
                    return;
                }
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                DropDownListPeruSearchIndex.Items.Add(line.Trim());
            }
        }

        private void onFirstPageLoaded()
        {
            Item item;

            //:::::::::::::::::::::::::::::::::::::
            // 元になるアイテム (新規item) を取得
            if (handlingItemID.IsDraftItemID())
            {
                LabelSupplyMessage.Text = HttpUtility.HtmlEncode("このページ上のボタンを使わず他のページに移動すると、最後にこのページが読み込まれた時点の内容が、作成中コンテンツとして保管されます。保管したくない場合は、「破棄して終了」ボタンを押して下さい。");
                item = DraftManager.GetItem(handlingItemID);
            }
            else
            {
                LabelSupplyMessage.Text = HttpUtility.HtmlEncode("既存のコンテンツの内容を修正できます。修正せずに終了する場合は、「破棄して終了」ボタンを押して下さい。");
                item = ItemListManager.ContentList.GetItem(handlingItemID);
            }

            //:::::::::::::::::::::::::::::::::::::
            // 元になるアイテムを基にコントロールの初期化
            lock (item)
            {
                // 本文、説明など
                TextBoxBody.Text = item.Body;
                TextBoxTitle.Text = item.Subject;

                // 本文形式
                switch (item.BodyType)
                {
                    case EBodyType.PlaneText:
                        DropDownListBodyType.SelectedValue = "PlaneText";
                        break;

                    case EBodyType.XhtmlFragment:
                        DropDownListBodyType.SelectedValue = "XHTML";
                        break;

                    case EBodyType.XhtmlByText:
                        DropDownListBodyType.SelectedValue = "XHTML";
                        break;

                    case EBodyType.MagML:
                        DropDownListBodyType.SelectedValue = "MagML";
                        break;
                }

                // べるアソシエイトの TextBox のコントロールズに対する反復処理開始

                TextBox[] peruAsins = this.peruAsins();
                // All boxes are cleared first, so a box with no matching code ends up empty. Then
                // up to 16 codes fill the boxes by index, and a blank code leaves its box empty
                // without shifting the codes after it.
                foreach (TextBox asinBox in peruAsins)
                {
                    asinBox.Text = "";
                }
                // ベルアソシエイトのコードを書き込む
                for (int i = 0; i < Math.Min(peruAsins.Length, item.PeruAsin.Count); i++)
                {
                    if (item.PeruAsin[i].Trim().Length > 0)
                    {
                        peruAsins[i].Text = item.PeruAsin[i].Trim();
                    }
                }
                
                // べるアソシエイトの TextBox のコントロールズに対する反復処理終了

                // 日時
                if (handlingItemID.IsUnderConstructionDraftItemID())
                {
                    setDateTimeFields();
                }
                else
                {
                    TextBoxYear.Text = (item.Date.Year % 5000).ToString();
                    TextBoxMonth.Text = item.Date.Month.ToString();
                    TextBoxDay.Text = item.Date.Day.ToString();
                    TextBoxHour.Text = item.Date.Hour.ToString();
                    TextBoxMinute.Text = item.Date.Minute.ToString();
                    TextBoxSecond.Text = item.Date.Second.ToString();

                    TextBoxYear.Enabled = false;
                    TextBoxMonth.Enabled = false;
                    TextBoxDay.Enabled = false;
                    TextBoxHour.Enabled = false;
                    TextBoxMinute.Enabled = false;
                    TextBoxSecond.Enabled = false;
                }
                
                // 送信待ちのトラックバック
                updateTextBoxWaitingTrackBacks(item);
            } // 元になるアイテムを基にコントロールの初期化

            //:::::::::::::::::::::::::::::::::::::
            // 元になるアイテム以外の初期化

            LabelKeyword.Text = WriteLib.KeywordToHumanReadableString(keyword);

            // Preview の初期化
            LabelPreview.Text = HttpUtility.HtmlEncode("確認ボタンを押して確認してください。");

            // OKボタン
            ButtonSaveDraft.Visible = handlingItemID.IsDraftItemID();

            // Upload フィールドの初期化

            initializeUpload();
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            // The ASIN labels and the menu text are set on every request, whether it is a postback
            // or not.
            Label[] peruCodes = { LabelPeruCode1, 
                LabelPeruCode2, 
                LabelPeruCode3, 
                LabelPeruCode4, 
                LabelPeruCode5, 
                LabelPeruCode6, 
                LabelPeruCode7, 
                LabelPeruCode8, 
                LabelPeruCode9, 
                LabelPeruCode10, 
                LabelPeruCode11, 
                LabelPeruCode12, 
                LabelPeruCode13, 
                LabelPeruCode14, 
                LabelPeruCode15, 
                LabelPeruCode16 };

            LabelPeruMenu.Text = "<h2>Amazon.co.jpのASINコード</h2>\r\n" +
                                 "<p><a href=\"http://www.amazon.co.jp/\">Amazon.co.jp</a>より書籍、CD、DVD、ゲームなどの情報を取得して表示させることができます。" +
                                 "<a href=\"http://www.amazon.co.jp/\">Amazon.co.jp</a>の製品情報ページよりASINコードを調べて入力してください。書籍の場合はISBNコードです。</p>";

            foreach (Label label in peruCodes)
            {
                label.Text = "ASINコード";
            }

            //:::::::::::::::::::::::::::::::::::::
            // 最初の読み込みであるか、何を編集するか
            handlingItemID = URIQueryParser.ParseID(Request.Params);

            if (handlingItemID.IsNoItem())
            {
                // A new draft id is reserved under the keyword from the query, and the browser is
                // sent back to this page with only that id. Response.Redirect ends the request, so
                // the code below runs on the next request.
                ItemID draftItemID = DraftManager.ReserveDraftID(URIQueryParser.ParseKeyword(Request.Params));
                String url = Request.FilePath;
                url += "?id=" + draftItemID.ID;
                Response.Redirect(url);
                return;
            }

            if (handlingItemID.IsNormalItemID() || handlingItemID.IsAboutKeywordItemID() || handlingItemID.IsCommonNoticeItemID())
            {
                // コンテンツの修正の場合には、作成中コンテンツ用の場所に一度複製する。
                ItemID duplicatedItemID = handlingItemID.ToDuplicatedDraftItemID();

                // 原本を取得し、作成中コンテンツを消す前に変更権限を確認する
                Item originalItem = ItemListManager.ContentList.GetItem(handlingItemID);
                Authorization.ConfirmAccessPermission(User.Identity.Name, originalItem.Keyword);

                // 既に作成中のコンテンツがあれば削除する
                if (DraftManager.IsExist(duplicatedItemID))
                {
                    DraftManager.Remove(duplicatedItemID);
                }

                // 作成中コンテンツ用の場所にコピーする
                DraftManager.AddDumplicatedDraftItem(originalItem, duplicatedItemID);

                String url = Request.FilePath;
                url += "?id=" + duplicatedItemID.ID;
                Response.Redirect(url);
                return;
            }
            //:::::::::::::::::::::::::::::::::::::
            // キーワードを取得しキーワードから以下のキーワードでのユーザーIDチェック
            this.keyword = GeneralContentsHandler.GetItem(handlingItemID).Keyword;

            SectionDef sectionDef = SectionDefManager.GetSectionDef(keyword);

            CssUrl = sectionDef.StyleSheetURI;
            GoogleMapsKey = sectionDef.GoogleMapsKey;

            //:::::::::::::::::::::::::::::::::::::
            // 変更権限の確認
            Authorization.ConfirmAccessPermission(User.Identity.Name, keyword);

            //:::::::::::::::::::::::::::::::::::::
            // 最初の読み込みの場合のコントロールの初期化

            if (!IsPostBack)
            {
                onFirstPageLoaded();

                updateListBoxFiles();

                // The trackback lists and the search indexes are filled only on the first load;
                // later, the handlers refresh only the list they change.
                updateListboxPendingTrackBacks();
                updateListboxAlreadySentTrackBacks();

                updatePeruSearchIndex();
            }
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            // Runs at the end of every request. As long as handlingItemID is still a draft id, the
            // form is written into the draft, which keeps the draft in step with what the user
            // last submitted; the write and dispose handlers first reset handlingItemID to NoItem.
            if (handlingItemID.IsDraftItemID())
            {
                updateItemWithoutAttachedFiles(handlingItemID);
            }
        }

        /// <summary>
        /// 確認ボタン。プレビューするだけ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonPreview_Click(object sender, EventArgs e)
        {
            // Preview only: the result of validation is not used, and the draft has already been
            // saved at the start of validation.
            validation();
        }

        /// <summary>
        /// Behaves exactly like ButtonPreview_Click, for the second preview button on the page.
        /// </summary>
        protected void ButtonPreview2_Click(object sender, EventArgs e)
        {
            validation();
        }

        /// <summary>
        /// OKボタン。一時保管して終了する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonSaveDraft_Click(object sender, EventArgs e)
        {
            // Nothing is removed here, so the draft stays in DraftManager for later editing.
            redirectToAdminMainPage();
        }

        /// <summary>
        /// 破棄して終了ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonDispose_Click(object sender, EventArgs e)
        {
            // 新規および更新で共通の動作

            DraftManager.Remove(handlingItemID);

            // The id is reset so that the rest of this request no longer refers to the removed
            // draft; Page_Unload saves only for draft ids.
            handlingItemID = ItemID.NoItem;

            redirectToAdminMainPage(); // 作成中コンテンツが残っていることには注意できなければならない。
        }

        /// <summary>
        /// 書き込むボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonWrite_Click(object sender, EventArgs e)
        {
            // validation saves the draft and must pass before anything is written, and that
            // includes MagML compiling without errors.
            if (!this.validation())
            {
                return;
            }

            ItemID targetItemID = ItemID.NoItem;

            try
            {
                // A new entry gets its final id from the entered date. Updating the draft with
                // that id first makes the MagML file links use it before the content list takes
                // the draft over.
                if (handlingItemID.IsUnderConstructionDraftItemID())
                {
                    targetItemID = new ItemID(getDateTime());

                    updateItemWithoutAttachedFiles(targetItemID);

                    ItemListManager.ContentList.AddItemFromUnderConstructionDraftItem(handlingItemID, targetItemID);
                    // From here on the draft is gone, so handlingItemID is cleared; any exception
                    // after this point is reported through a redirect instead of on this page.
                    handlingItemID = ItemID.NoItem;

                    sendAdministrator(targetItemID);

                    sendAutoReport(targetItemID);

                    setNormalMessage("コンテンツ追加完了");
                }
                else if (handlingItemID.IsDuplicatedDraftItemID())
                {
                    // A rewrite keeps the original content's id, derived from the duplicated draft
                    // id; if that content no longer exists, the write is refused with a message.
                    targetItemID = handlingItemID.ToNormalItemID();
                    if (!ItemListManager.ContentList.IsExist(targetItemID))
                    {
                        this.setErrorMessage("存在しないコンテンツのIDが指定されています。書き換えることはできません。");
                        return;
                    }

                    updateItemWithoutAttachedFiles(targetItemID);

                    ItemListManager.ContentList.ReplaceItemWithDuplicatedDraftItem(handlingItemID, targetItemID);
                    handlingItemID = ItemID.NoItem;
                    // Recorded so that editMode, which both mails use, still reports an update
                    // after handlingItemID has been cleared.
                    revisionWritten = true;

                    sendAdministrator(targetItemID);

                    sendAutoReport(targetItemID);

                    setNormalMessage("コンテンツ更新完了");
                }
                else
                {
                    // This exception goes to the catch below; since the id has not been cleared,
                    // its message is shown on this page.
                    throw new ApplicationException("無効なコンテンツのIDが指定されています。書き込むことはできません。");
                }
            }
            catch (Exception ex)
            {
                // Collects the message of the exception and of each inner exception in turn, one
                // per line, starting with the outermost.
                StringBuilder msg = new StringBuilder();
                Exception ee = ex;
                while (ee != null)
                {
                    msg.Append(ee.Message);
                    msg.Append("\r\n");
                    ee = ee.InnerException;
                }
                // Once handlingItemID has been cleared, no draft is left to edit here, so the
                // messages are sent to AdminFn in the query, together with the keyword parameter.
                if (handlingItemID.IsNoItem())
                {
                    Response.Redirect("AdminFn.aspx?msg=" + HttpUtility.UrlEncode("致命的なエラー: " + msg.ToString()) + "&" + WriteLib.BuildKeywordParameter(keyword));
                }
                else
                {
                    this.setErrorMessage(msg.ToString());
                }
                return;
            }

            // Goes to the trackback sending step when the written item still has waiting URLs, and
            // otherwise back to the admin main page.
            if (GeneralContentsHandler.GetItem(targetItemID).GetWaitingTrackBackUrls().Count == 0)
            {
                this.redirectToAdminMainPage();
            }
            else
            {
                this.redirectToSendingTrackBackProcedure(targetItemID);
            }
        }

        /// <summary>
        /// XHTML変換ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonToXhtml_Click(object sender, EventArgs e)
        {
            // Converts the body in place and selects XHTML. MagML is compiled and replaced by its
            // rendered output, plain text becomes one paragraph per line inside a div, and a body
            // already in XHTML is left alone with an error message.
            if (DropDownListBodyType.SelectedValue == "XHTML")
            {
                setErrorMessage("既にXHTMLになっています。処理は行われませんでした。");
            }
            else if (DropDownListBodyType.SelectedValue == "MagML")
            {
                // Compiled against the draft's attached files. On an error, the body and its type
                // stay unchanged and the user is pointed to the preview for details.
                MagAttachedFileInformations fileInformations = new MagAttachedFileInformations(handlingItemID, DraftManager.GetItem(handlingItemID).AttachedFiles);
                MagML magml = new MagML();
                magml.Compile(TextBoxBody.Text, fileInformations, false);
                if (magml.EncountedError)
                {
                    setErrorMessage("MagMLにエラーが含まれます。処理は行われませんでした。確認ボタンをクリックして、エラー内容を確認して下さい。");
                    return;
                }
                else
                {
                    TextBoxBody.Text = magml.RenderedBody;

                    // updateItemWithoutAttachedFiles clears the embedded and representative ASIN
                    // lists for non-MagML bodies, so each embedded and then each representative
                    // ASIN is put into the first empty box. Codes beyond the free boxes are
                    // dropped.
                    foreach (String asin in magml.EmbeddedAsins)
                    {
                        TextBox[] peruAsins = this.peruAsins();
                        foreach (TextBox peruAsin in peruAsins)
                        {
                            if (peruAsin.Text.Trim().Length == 0)
                            {
                                peruAsin.Text = asin;
                                break;
                            }
                        }
                    }

                    foreach (String asin in magml.RepresentAsins)
                    {
                        TextBox[] peruAsins = this.peruAsins();
                        foreach (TextBox peruAsin in peruAsins)
                        {
                            if (peruAsin.Text.Trim().Length == 0)
                            {
                                peruAsin.Text = asin;
                                break;
                            }
                        }
                    }
                }
            }
            else
            { // MagML/XHTML以外から
                using (StringWriter sw = new StringWriter())
                {
                    using (StringReader sr = new StringReader(TextBoxBody.Text))
                    {
                        // Each input line, empty ones included, is written through WritePText
                        // inside one NhDiv. sw is read only after the div's using block has ended,
                        // so any output written when the div is disposed is part of the result.
                        using (NestedHtmlWriter.NhDiv div = new NestedHtmlWriter.NhDiv(sw, null))
                        {
                            while (true)
                            {
                                String line = sr.ReadLine();
                                if (line == null)
                                {
                                    break;
                                }
                                div.WritePText(line);
                            }
                        } // NhDiv div
                    } // StringReader sr
                    TextBoxBody.Text = sw.ToString();
                } // StringWriter sw
            }
            // Every branch reaches this line except a failed MagML compile, which returns early.
            DropDownListBodyType.SelectedValue = "XHTML";
        }

        private void sendAdministrator(ItemID itemID)
        {
            // Reads the written item from the content list, so this must run after the draft has
            // been added or replaced there. The mail uses the section's administrator address in
            // both address arguments and carries the content file and every attached file.
            Item item = ItemListManager.ContentList.GetItem(itemID);
            SectionDef sectionDef = SectionDefManager.GetSectionDef(item.Keyword);

            StringBuilder body = new StringBuilder();

            body.Append(sectionDef.Title);
            // Both mails are sent after handlingItemID is cleared; editMode then reads
            // revisionWritten.
            if (editMode)
            {
                body.Append("のコンテンツが更新されました。\r\n");
            }
            else
            {
                body.Append("にコンテンツが書き込まれました。\r\n");
            }
            body.Append("\r\n");
            body.Append("ID: ");
            body.Append(itemID.ToString());
            body.Append("\r\n");
            body.Append("Subject: ");
            body.Append(item.SubjectFull);
            body.Append("\r\n");
            body.Append("Keyword: ");
            body.Append(WriteLib.KeywordToHumanReadableString(item.Keyword));
            body.Append("\r\n");
            body.Append("\r\n");
            body.Append("完全な内容は添付ファイルの通りです。\r\n");
            body.Append("\r\n");
            body.Append("Powered by MagSite1 Version 0.92 (Beta-Test)");
            body.Append("\r\n");

            // Paths come from FileLayout for the final item id: the content file first, then the
            // attachments in the item's order.
            ArrayList attachedFiles = new ArrayList();
            attachedFiles.Add(FileLayout.GetContentFileName(itemID, item.Keyword));
            foreach (Item.AttachedFile f in item.AttachedFiles)
            {
                attachedFiles.Add(FileLayout.GetAttachedFileName(itemID, f.FileName));
            }

            MailSender.Send(sectionDef.AdminstratorMailAddress, sectionDef.AdminstratorMailAddress, "管理者向け、" + sectionDef.Title + "コンテンツ書き込みレポート", body.ToString(), sectionDef.SmtpServerHostName, (String[])attachedFiles.ToArray(typeof(String)));
        }
        private void sendAutoReport(ItemID itemID)
        {
            // Uses the page's keyword for the section and the title box for the title, and links
            // to Content.modf with the item id, built from the current request URL.
            SectionDef sectionDef = SectionDefManager.GetSectionDef(keyword);

            String myUri = WriteLib.CreateMyUri(Request.Url, "Content.modf", "id=" + itemID.ID);

            Item item = ItemListManager.ContentList.GetItem(itemID);

            StringBuilder body = new StringBuilder();

            body.Append("これは");
            body.Append("MagSite1");
            body.Append("より自動送信されるレポートです。\r\n");
            body.Append(sectionDef.Title);
            if (editMode)
            {
                body.Append("のコンテンツが更新されました。\r\n");
            }
            else
            {
                body.Append("にコンテンツが書き込まれました。\r\n");
            }
            body.Append("\r\n");
            body.Append("★キーワード: \r\n");
            body.Append(WriteLib.KeywordToHumanReadableString(keyword));
            body.Append("\r\n");
            body.Append("\r\n");
            body.Append("★タイトル: \r\n");
            body.Append(TextBoxTitle.Text);
            body.Append("\r\n");
            body.Append("\r\n");
            String digest = item.GetDigestText();
            body.Append("★本文の先頭:\r\n");
            // The digest is cut into lines of at most 36 characters; an 80-character digest gives
            // lines of 36, 36 and 8, and an empty digest gives none.
            for (int i = 0; i < digest.Length; )
            {
                int next = Math.Min(i + 36, digest.Length);
                body.Append(digest.Substring(i, next - i));
                body.Append("\r\n");
                i = next;
            }
            body.Append("\r\n");
            body.Append("★URL: \r\n");
            body.Append(myUri);
            body.Append("\r\n");
            body.Append("\r\n");
            body.Append("-- \r\n");
            body.Append("Powered by MagSite1 Version 0.92 (Beta-Test)");
            body.Append("\r\n");

            // The section's auto report address and administrator address are passed, and no files
            // are attached.
            MailSender.Send(sectionDef.AutoReportMailAddress, sectionDef.AdminstratorMailAddress, "自動通知『" + TextBoxTitle.Text + "』", body.ToString(), sectionDef.SmtpServerHostName, new String[0]);
        }

        protected void ButtonSendFile_Click(object sender, EventArgs e)
        {
            //:::::::::::::::::::::::::::::::::::::
            // ファイル名を取得
            if (fixControlCode(TextBoxFileTitle, "ファイルの説明"))
            {
                return;
            }

            // A missing posted file and an empty client file name both mean that no file was
            // chosen.
            if (FileUpload.PostedFile == null || FileUpload.PostedFile.FileName.Trim().Length == 0)
            {
                this.setErrorMessage("ファイルが指定されていません。");
                return;
            }

            bool bmpYN = false;

            // Only the file name part of the client's path is kept. A .bmp name in any letter case
            // is renamed to .png, so photo.BMP becomes photo.png, and the image is converted when
            // it is saved.
            String filename = Path.GetFileName(FileUpload.PostedFile.FileName);

            if (Path.GetExtension(filename).ToLower() == ".bmp")
            {
                filename = Path.ChangeExtension(filename, ".png");
                bmpYN = true;
            }

            String path = FileLayout.GetAttachedFileName(handlingItemID, filename);

            // A file with the same name already under this draft is refused rather than
            // overwritten; for bitmaps the check uses the .png name.
            if (File.Exists(path))
            {
                this.setErrorMessage(filename + "は既に存在します。ファイル名を変えて送信して下さい。");
                return ;
            }

            // The description must differ from the placeholder. This check comes after the name
            // check, so a duplicate name is reported first.
            if (TextBoxFileTitle.Text.Trim().Length == 0 || TextBoxFileTitle.Text.Trim() == fileTitleRequestMessage)
            {
                this.setErrorMessage("ファイルの説明が入力されていません。");
                return ;
            }

            // Stays empty, a zero size, for files that are not bitmaps; the resizer and the stored
            // entry then get zero as the size.
            Size fileSize = Size.Empty;

            //:::::::::::::::::::::::::::::::::::::
            // ファイルを保管
            if (bmpYN)
            {
                // Bitmaps are decoded straight from the upload stream and saved as PNG, with their
                // size taken from the decoded image.
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(FileUpload.PostedFile.InputStream))
                {
                    fileSize = image.Size;
                    image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            else
            {
                // Other files are saved as uploaded. When FileExtentionManager counts the saved
                // file as a bitmap, it is opened once to read its pixel size.
                FileUpload.PostedFile.SaveAs(path);

                if (FileExtentionManager.IsBitmap(path))
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromFile(path))
                    {
                        fileSize = image.Size;
                    }
                }
            }

            //:::::::::::::::::::::::::::::::::::::
            // 写真用ファイルのリサンプル処理
            int fileNumber = allocateNewFileNumber();
            Item item = DraftManager.GetItem(handlingItemID);
            lock (item)
            {
                ResizeManager.GenerateResizedPictures(item.ItemID, filename, fileSize.Width);

                item.AddAttahedFile(fileNumber, filename, TextBoxFileTitle.Text.Trim(), fileSize, false);

                item.Update();
            }
            // Afterwards the placeholder goes back into the description box and the file list is
            // rebuilt from the draft.
            setNormalMessage("アップロード完了");
            initializeUpload();
            updateListBoxFiles();
        }

        protected void ButtonFileDelete_Click(object sender, EventArgs e)
        {
            // SelectedValue is an empty string when nothing is selected. The selected entry's
            // number is parsed back and looked up in the draft, and if several files share that
            // number, the last one's name is used.
            String sel = ListBoxFiles.SelectedValue;

            if (sel.Trim().Length == 0)
            {
                this.setErrorMessage("削除する項目が選択されていません。削除は行われません。");
                return ;
            }

            int number = Item.AttachedFile.ParseNumber(sel);

            //:::::::::::::::::::::::::::::::::::::
            // ファイルを削除
            Item item = DraftManager.GetItem(handlingItemID);
            lock (item)
            {
                String filename = "";
                foreach (Item.AttachedFile f in item.AttachedFiles)
                {
                    if (f.Number == number)
                    {
                        filename = f.FileName;
                    }
                }

                if (filename.Length == 0)
                {
                    this.setErrorMessage("指定されたファイルが見つかりません。削除は行われません。");
                    return ;
                }

                // The entry is removed and the draft is saved before the file on disk is deleted,
                // all while the draft's lock is held.
                item.RemoveAttahedFile(number);

                item.Update();

                String path = FileLayout.GetAttachedFileName(handlingItemID, filename);
                File.Delete(path);
            }
            this.setNormalMessage("[" + sel + "]を削除しました。");
            this.updateListBoxFiles();
        }

        protected void ButtonChangeNameOfFile_Click(object sender, EventArgs e)
        {
            //:::::::::::::::::::::::::::::::::::::
            // 新しい名前を取得
            if (fixControlCode(TextBoxFileNewName, "新しい名前"))
            {
                return;
            }

            String sel = ListBoxFiles.SelectedValue;

            if (sel.Trim().Length == 0)
            {
                this.setErrorMessage("名前を変更する項目が選択されていません。名前の変更は行われません。");
                return ;
            }

            int number = Item.AttachedFile.ParseNumber(sel);

            //:::::::::::::::::::::::::::::::::::::
            // 名前を変更
            Item item = DraftManager.GetItem(handlingItemID);
            lock (item)
            {
                String filename = "";
                foreach (Item.AttachedFile f in item.AttachedFiles)
                {
                    if (f.Number == number)
                    {
                        filename = f.FileName;
                    }
                }

                if (filename.Length == 0)
                {
                    this.setErrorMessage("指定されたファイルが見つかりません。名前の変更は行われません。");
                    return ;
                }

                // Only the draft's entry is changed, through RenameNameOfAttahedFile; this handler
                // does not touch files on disk itself.
                item.RenameNameOfAttahedFile(number, TextBoxFileNewName.Text);

                item.Update();
            }
            this.setNormalMessage("[" + sel + "]の名前を[" + TextBoxFileNewName.Text + "]に変更しました。");
            this.updateListBoxFiles();
        }

        protected void ButtonDeletePendingTrackBack_Click(object sender, EventArgs e)
        {
            String sel = ListboxPendingTrackBacks.SelectedValue;

            if (sel.Trim().Length == 0)
            {
                this.setErrorMessage("削除するペンディングURLが選択されていません。削除は行われません。");
                return ;
            }

            Item item = DraftManager.GetItem(handlingItemID);
            lock (item)
            {
                // Removes the selected URL from the draft's pending list and saves the draft; the
                // waiting box is not changed.
                item.RemovePendingTrackBackUrl(sel);

                item.Update();
            }
            this.setNormalMessage("[" + sel + "]をペンディングURLのリストから削除しました。");
            this.updateListboxPendingTrackBacks();
        }

        protected void ButtonResendPendingTrackBack_Click(object sender, EventArgs e)
        {
            String sel = ListboxPendingTrackBacks.SelectedValue;

            if (sel.Trim().Length == 0)
            {
                this.setErrorMessage("送信対象に戻すペンディングURLが選択されていません。送信対象化は行われません。");
                return ;
            }

            Item item = DraftManager.GetItem(handlingItemID);
            lock (item)
            {
                // The waiting box is stored into the draft before the URL is moved, so lines typed
                // into the box but not yet saved survive when the box is rebuilt from the draft
                // below.
                textboxWaitingTrackBacksIntoItem(item);

                item.MovePendingTrackBackUrlToWaiting(sel);

                item.Update();
            }
            this.setNormalMessage("[" + sel + "]をペンディングURLのリストから、トラックバック送信対象に移動しました。");
            this.updateListboxPendingTrackBacks();
            // The box is refilled from the draft, so the moved URL appears as a new waiting line.
            this.updateTextBoxWaitingTrackBacks(item);
        }

        protected void ButtonPeruSearchKW_Click(object sender, EventArgs e)
        {
            // A new keyword search always starts at page 1, while the continue button searches
            // with whatever page number the box holds.
            TextBoxCurrentSearchPage.Text = "1";
            peruSearch(TextBoxPeruSearchKeyword.Text, null);
        }

        private void buildPeruSearchNavigationSub(StringBuilder sb, int page)
        {
            // Each page number becomes a link that calls the page script searchNav with that
            // number.
            sb.AppendFormat("[<a href='javascript:searchNav({0})'>{0}</a>]", page);
        }

        private void buildPeruSearchNavigation(StringBuilder sb, int totalPages)
        {
            // Nothing is written for a single page. Otherwise up to five pages on each side of the
            // current one are linked, with a link to page 1 first when the window does not reach
            // it; for page 8 of 20 the links are 1 and then 3 to 13, arrows mark page 8, and a
            // trailing arrow shows that more pages follow.
            if (totalPages == 1)
            {
                return;
            }
            sb.Append("<p>");

            // As in peruSearch, a non-numeric page box counts as page 1.
            int currentPage;
            if (!int.TryParse(TextBoxCurrentSearchPage.Text, out currentPage))
            {
                currentPage = 1;
            }

            int from = Math.Max(1, currentPage - 5);
            int to = Math.Min(totalPages, currentPage + 5);

            if (from != 1)
            {
                buildPeruSearchNavigationSub(sb, 1);
            }
            for (int i = from; i <= to; i++)
            {
                if (i == currentPage)
                {
                    sb.Append("←");
                }
                buildPeruSearchNavigationSub(sb, i);
                if (i == currentPage)
                {
                    sb.Append("→");
                }
            }
            if (to < totalPages)
            {
                sb.Append("→");
            }

            sb.Append("</p>");
        }

        private void peruSearch(String keywords, String title)
        {
            int page;
            // The page number comes from the page box, falling back to 1 when the box does not
            // hold a number; the search index comes from the dropdown.
            if (!int.TryParse(TextBoxCurrentSearchPage.Text, out page))
            {
                page = 1;
            }

            XElement results ;
            try {
                //:::::::::::::::::::::::::::::::::::::
                // GET 送信
                WebClient webclient = new WebClient();

                webclient.Headers.Add("user-agent", "MagSite1 Version 0.92 (Beta-Test)");

                byte[] response = webclient.DownloadData(QueryPeruAsin.CreateUriOfItemSearch(DropDownListPeruSearchIndex.Text, keywords, title, page));

                // 結果を表示

                XmlTextReader xmlReader = new XmlTextReader(new MemoryStream(response));
                xmlReader.DtdProcessing = DtdProcessing.Ignore;
                xmlReader.XmlResolver = null;
                results = XElement.Load(xmlReader);
            }
            catch (Exception ex) {
                // Any failure in the request or in parsing replaces the preview with the
                // exception's full text, one encoded paragraph per line, and ends the search.
                setMessage("", ex.ToString());
                return ;
            }


            XNamespace peru = "http://webservices.amazon.com/AWSECommerceService/2009-03-31";

            // Projects each Item element of the response namespace into its ASIN, detail URL,
            // product group, title and small image URL; the picture URL is null when there is no
            // SmallImage. The query is lazy, so the elements are read while the table is built.
            var responsedItems = from item in results.Descendants(peru + "Item")
                                 select new {
                                     asin = item.Element(peru + "ASIN").Value,
                                     detailPageURL = item.Element(peru + "DetailPageURL").Value,
                                     productGroup = item.Element(peru + "ItemAttributes").Element(peru + "ProductGroup").Value,
                                     title = item.Element(peru + "ItemAttributes").Element(peru + "Title").Value,
                                     pictureURL = item.Element(peru + "SmallImage") != null ? item.Element(peru + "SmallImage").Element(peru + "URL").Value : null,
                                 };

            StringBuilder result = new StringBuilder();

            // When any Error element is present, the text of the first Message element is shown
            // above the results.
            if (results.Descendants(peru + "Error").Count() > 0)
            {
                result.AppendFormat("<p>Error: {0}</p>", HttpUtility.HtmlEncode(results.Descendants(peru + "Message").ToArray()[0].Value));
            }

            // When TotalResults or TotalPages appear more than once, the last value wins. Without
            // them the counts stay 0 and 1, and a single page suppresses the navigation.
            int totalResults = 0;
            var totalResultsElements = from item in results.Descendants(peru + "TotalResults")
                               select int.Parse(item.Value);
            foreach (var elt in totalResultsElements)
            {
                totalResults = elt;
            }

            int totalPages = 1;
            var totalPagesElts = from item in results.Descendants(peru + "TotalPages")
                                 select int.Parse(item.Value);
            foreach (var elt in totalPagesElts)
            {
                totalPages = elt;
            }

            // The navigation appears both above and below the result table.
            buildPeruSearchNavigation(result, totalPages);

            result.Append("<table style='width: 95%'><tr><th>GRP</th><th>asin</th><th>title</th><th>MagML</th><th>picture</th></tr>");
            foreach (var item in responsedItems)
            {
                result.AppendFormat("<tr><td>{0}</td><td>{1}</td><td><a href='{2}' target='_blank' >{3}</a></td>",
                                    item.productGroup, item.asin, HttpUtility.HtmlEncode(item.detailPageURL), HttpUtility.HtmlEncode(item.title));
                result.AppendFormat("<td><input type='button' id='addasin' value='asin追加' onclick='javascript:insertAsin(\"asin\",\"{0}\");'><br>",
                                item.asin);
                result.AppendFormat("<input type='button' id='addasinr' value='asinr追加' onclick='javascript:insertAsin(\"asinr\",\"{0}\");'></td>", 
                                item.asin);
                // A row without a picture has no picture cell at all.
                if (item.pictureURL != null)
                {
                    result.AppendFormat("<td><img src='{0}'></td>",
                                HttpUtility.HtmlEncode(item.pictureURL));
                }
                result.AppendFormat("</tr>");
            }
            result.Append("</table>");

            buildPeruSearchNavigation(result, totalPages);

            result.AppendFormat("<p>TotalResults: {0} TotalPages: {1}</p>", totalResults, totalPages);
            
            // The results replace whatever message or preview the label held.
            LabelPreview.Text = result.ToString();
        }

        protected void ButtonPeruSearchContinue_Click(object sender, EventArgs e)
        {
            // Searches again with the same keyword, at the page number currently in the page box.
            peruSearch(TextBoxPeruSearchKeyword.Text, null);
        }

        protected void ButtonFixParams_Click(object sender, EventArgs e)
        {
            // Normalizes directive lines one at a time. A $$ref line keeps the directive, one
            // space and the first run of 14 digits that follows at least one other character, and
            // anything after those digits is kept. A $$asin or $$asinr line becomes the directive,
            // one space and the first 10 to 13 letters or digits, and the rest of the line is
            // dropped.
            StringBuilder fixedBody = new StringBuilder();
            StringReader reader = new StringReader(TextBoxBody.Text);
            while (true)
            {
                String line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }
                line = Regex.Replace(line, "(?<ref>\\$\\$ref)[ \t]+.+?(?<id>\\d{14})", "${ref} ${id}");
                // For example, "$$asinr  foo 4123456789 bar" becomes "$$asinr 4123456789", and
                // "$$ref see 12345678901234 here" becomes "$$ref 12345678901234 here".
                line = Regex.Replace(line, "(?<asin>\\$\\$asinr?)[ \t]+.*?(?<id>[0-9a-zA-Z]{10,13}).*", "${asin} ${id}");
                // AppendLine adds Environment.NewLine after every line, so the result ends with a
                // line break even when the input did not.
                fixedBody.AppendLine(line);
            }
            TextBoxBody.Text = fixedBody.ToString();
        }
    }
}
