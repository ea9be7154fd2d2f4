/*
 * A six-page Windows Forms setup wizard whose pages are language choice, welcome, options, ready
 * summary, progress and finish. The constructor builds every page once as a hidden panel inside
 * one content card. ShowPage then shows one panel by index, and UpdateHeader and UpdateNavigation
 * rebuild the header, brand rail and footer buttons from pageIndex and operationMode. Choosing a
 * language runs ApplySelectedLanguage, which reloads the localized text and fonts and rewrites
 * every caption. NextClicked drives the flow. BeginInstall runs InstallerEngine.Install on a
 * BackgroundWorker, and installationInProgress blocks Back, Cancel and closing until it reports;
 * the outcome is left in the static ProcessExitCode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows.Forms;
namespace BraroTec.Zenviza.Setup {
    sealed class InstallerForm : Form {
        /// <summary>
        /// Exit code read after the form closes. It starts at 2 and keeps its last value. Cancel
        /// before completion writes 2, a failed install writes 1, and a finished install, a
        /// blocked-mode close, a launched uninstaller or the Finish button write 0. Closing through
        /// the title bar writes nothing, so the last value stands.
        /// </summary>
        internal static int ProcessExitCode = 2;

        /// <summary>
        /// Left-hand rail that shows the operation mode and the current page; UpdateHeader pushes
        /// both to it on every page change.
        /// </summary>
        private readonly BrandRail brandRail;
        private readonly Panel mainPanel;
        private readonly Panel headerPanel;
        private readonly Panel footerPanel;
        private readonly Label headerEyebrow;
        private readonly Label headerTitle;
        private readonly Label headerSubtitle;
        private readonly Label footerVersion;
        /// <summary>
        /// Footer buttons whose text, visibility and Enter/Esc roles UpdateNavigation reassigns per
        /// page and mode; backButton also becomes the uninstall button on a reinstall welcome page.
        /// </summary>
        private readonly PremiumButton backButton;
        private readonly PremiumButton nextButton;
        private readonly PremiumButton cancelButton;
        /// <summary>
        /// Rounded card that hosts all six page panels at the same position; only the panel
        /// matching pageIndex is visible.
        /// </summary>
        private readonly PremiumSurfacePanel contentCard;
        /// <summary>
        /// Page panels in index order: language 0, welcome 1, options 2, ready 3, progress 4,
        /// finish 5. ShowPage, CurrentPageTitle and UpdateNavigation all rely on this numbering.
        /// </summary>
        private readonly Panel languagePage;
        private readonly Panel welcomePage;
        private readonly Panel optionsPage;
        private readonly Panel readyPage;
        private readonly Panel progressPage;
        private readonly Panel finishPage;
        /// <summary>
        /// One card per offered language; SelectLanguageCard marks the card whose code equals
        /// selectedLanguage.
        /// </summary>
        private readonly LanguageOptionCard languageRu;
        private readonly LanguageOptionCard languageKo;
        private readonly LanguageOptionCard languageEn;
        private readonly LanguageOptionCard languageJa;
        private readonly LanguageOptionCard languageVi;
        private readonly LanguageOptionCard languageTw;
        /// <summary>
        /// These three labels are not readonly because BuildLanguagePage assigns them, and readonly
        /// fields can only be set in the constructor.
        /// </summary>
        private Label languageHeading;
        private Label languageInstruction;
        private Label languageHandoff;
        private readonly Label welcomeHeading;
        private readonly Label welcomeBody;
        private readonly PremiumSurfacePanel welcomeInfoCard;
        private readonly Label welcomeInfoTitle;
        private readonly Label welcomeInfoBody;
        private readonly Label optionsHeading;
        private readonly Label optionsBody;
        private readonly Label versionTitle;
        private readonly Label versionValue;
        private readonly Label locationTitle;
        /// <summary>
        /// Editable install path. ValidateInstallLocation rewrites it with the normalized path, and
        /// BeginInstall passes its text to the engine.
        /// </summary>
        private readonly TextBox locationValue;
        private readonly PremiumButton browseButton;
        private readonly Label languageTitle;
        private readonly Label languageValue;
        private readonly CheckBox desktopShortcut;
        private readonly Label userDataNote;
        private readonly Label readyHeading;
        private readonly Label readyBody;
        private readonly PremiumSurfacePanel readySummaryCard;
        private readonly Label readySummary;
        private readonly Label progressHeading;
        private readonly Label progressBody;
        private readonly Label statusLabel;
        private readonly PremiumActivityBar progress;
        private readonly Label progressPolicy;
        private readonly SuccessGlyph successGlyph;
        private readonly Label finishHeading;
        private readonly Label finishBody;
        private readonly CheckBox launchAfter;
        private readonly Label finishNoteText;
        /// <summary>
        /// Localized strings for selectedLanguage. ApplySelectedLanguage replaces this object
        /// before it reads any caption from it.
        /// </summary>
        private LocalizedText text;
        /// <summary>
        /// Language code, taken from the normalized constructor argument or the preferred language,
        /// and later from the LanguageCode of the clicked card.
        /// </summary>
        private string selectedLanguage;
        /// <summary>
        /// Current page, kept within 0..5 by ShowPage.
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// True from the start of BeginInstall until its worker completes. While set, Back, Cancel,
        /// a second BeginInstall and closing the form all do nothing.
        /// </summary>
        private bool installationInProgress;
        /// <summary>
        /// Set only after a successful install, so that Cancel reports 0 once the product is in
        /// place.
        /// </summary>
        private bool installationCompleted;
        private readonly ExistingInstallationInfo existingInstallation;
        /// <summary>
        /// Decided once in the constructor from the existing installation. It selects the welcome
        /// copy, the footer buttons, the header eyebrow and the mode passed to the engine.
        /// </summary>
        private InstallOperationMode operationMode;

        internal InstallerForm(string initialLanguage, ExistingInstallationInfo existingInfo) {
            // A null argument becomes an empty ExistingInstallationInfo, so later reads of Exists
            // and the other fields need no null checks.
            existingInstallation = existingInfo == null ? new ExistingInstallationInfo() : existingInfo;
            operationMode = InstallerEngine.DetermineOperationMode(existingInstallation);

            // If the passed language does not normalize to a code, an empty result falls back to
            // the engine's preferred installer language.
            selectedLanguage = LocalizedText.NormalizeLanguage(initialLanguage);
            if (string.IsNullOrEmpty(selectedLanguage)) {
                selectedLanguage = InstallerEngine.GetPreferredInstallerLanguage();
            }

            text = LocalizedText.ForLanguage(selectedLanguage);
            Text = text.LanguageWindowTitle;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = true;
            // WinForms auto scaling is off. Every position and size goes through
            // InstallerPalette.Scale instead, so any new control must use Scale too or it will not
            // line up.
            AutoScaleMode = AutoScaleMode.None;
            // 1120 by 720 unscaled: a 300-wide brand rail plus an 820-wide main panel, both 720
            // tall.
            ClientSize = new Size(InstallerPalette.Scale(1120), InstallerPalette.Scale(720));
            MinimumSize = new Size(InstallerPalette.Scale(1120), InstallerPalette.Scale(720));
            Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Regular);
            BackColor = InstallerPalette.Canvas;
            DoubleBuffered = true;

            // If the icon cannot be extracted from the executable, the error is ignored and the
            // form keeps its current icon, which is also what the brand rail receives.
            try {
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            } catch {
            }

            brandRail = new BrandRail(Icon);
            brandRail.SetOperationMode(operationMode);
            brandRail.Location = new Point(InstallerPalette.Scale(0), InstallerPalette.Scale(0));
            brandRail.Size = new Size(InstallerPalette.Scale(300), InstallerPalette.Scale(720));
            brandRail.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(brandRail);

            mainPanel = new Panel();
            mainPanel.Location = new Point(InstallerPalette.Scale(300), InstallerPalette.Scale(0));
            mainPanel.Size = new Size(InstallerPalette.Scale(820), InstallerPalette.Scale(720));
            mainPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mainPanel.BackColor = InstallerPalette.Canvas;
            Controls.Add(mainPanel);

            // Docked to the top at 96 high, matching the 96 offset of contentHost below it.
            headerPanel = new Panel();
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Height = InstallerPalette.Scale(96);
            headerPanel.BackColor = InstallerPalette.Canvas;
            mainPanel.Controls.Add(headerPanel);

            headerEyebrow = new Label();
            headerEyebrow.Location = new Point(InstallerPalette.Scale(34), InstallerPalette.Scale(18));
            headerEyebrow.Size = new Size(InstallerPalette.Scale(590), InstallerPalette.Scale(22));
            headerEyebrow.Font = InstallerTypography.Create(selectedLanguage, 13F, FontStyle.Bold);
            headerEyebrow.ForeColor = Color.FromArgb(42, 150, 130);
            // Placeholder only. UpdateHeader replaces this text as soon as ShowPage(0) runs.
            headerEyebrow.Text = "SECURE WINDOWS SETUP";
            headerPanel.Controls.Add(headerEyebrow);

            headerTitle = new Label();
            headerTitle.Location = new Point(InstallerPalette.Scale(32), InstallerPalette.Scale(41));
            headerTitle.Size = new Size(InstallerPalette.Scale(640), InstallerPalette.Scale(42));
            headerTitle.Font = InstallerTypography.Create(selectedLanguage, 25F, FontStyle.Bold);
            headerTitle.ForeColor = InstallerPalette.TextPrimary;
            headerTitle.AutoEllipsis = false;
            headerPanel.Controls.Add(headerTitle);

            headerSubtitle = new Label();
            // Right-aligned page counter such as "01 / 06", written by UpdateHeader.
            headerSubtitle.Location = new Point(InstallerPalette.Scale(680), InstallerPalette.Scale(45));
            headerSubtitle.Size = new Size(InstallerPalette.Scale(108), InstallerPalette.Scale(28));
            headerSubtitle.TextAlign = ContentAlignment.MiddleRight;
            headerSubtitle.Font = InstallerTypography.Create(selectedLanguage, 14F);
            headerSubtitle.ForeColor = InstallerPalette.TextMuted;
            headerPanel.Controls.Add(headerSubtitle);

            // The footer is 94 high, so 96 of header plus 530 of content host plus 94 of footer
            // fills the 720 height exactly.
            footerPanel = new Panel();
            footerPanel.Dock = DockStyle.Bottom;
            footerPanel.Height = InstallerPalette.Scale(94);
            footerPanel.BackColor = InstallerPalette.Canvas;
            mainPanel.Controls.Add(footerPanel);

            Panel footerBorder = new Panel();
            footerBorder.Dock = DockStyle.Top;
            footerBorder.Height = InstallerPalette.Scale(1);
            footerBorder.BackColor = InstallerPalette.Border;
            footerPanel.Controls.Add(footerBorder);

            footerVersion = new Label();
            footerVersion.Location = new Point(InstallerPalette.Scale(34), InstallerPalette.Scale(35));
            footerVersion.Size = new Size(InstallerPalette.Scale(180), InstallerPalette.Scale(24));
            footerVersion.ForeColor = InstallerPalette.TextMuted;
            footerVersion.Font = InstallerTypography.Create(selectedLanguage, 13F);
            footerVersion.Text = Program.ProductName + "  " + Program.PublicVersion;
            footerPanel.Controls.Add(footerVersion);

            // The footer slot indices are 0 for Next, 1 for Cancel and 2 for Back;
            // InstallerPalette.FooterButtonBounds turns each index into its bounds.
            backButton = new PremiumButton(PremiumButtonKind.Secondary);
            backButton.Bounds = InstallerPalette.FooterButtonBounds(2);
            backButton.Click += BackClicked;
            footerPanel.Controls.Add(backButton);

            nextButton = new PremiumButton(PremiumButtonKind.Primary);
            nextButton.Bounds = InstallerPalette.FooterButtonBounds(0);
            nextButton.Click += NextClicked;
            footerPanel.Controls.Add(nextButton);

            cancelButton = new PremiumButton(PremiumButtonKind.Ghost);
            cancelButton.Bounds = InstallerPalette.FooterButtonBounds(1);
            cancelButton.Click += CancelClicked;
            footerPanel.Controls.Add(cancelButton);

            // Fills the band between header and footer: top 96, height 530.
            Panel contentHost = new Panel();
            contentHost.Location = new Point(
                InstallerPalette.Scale(0),
                InstallerPalette.Scale(96)
            );
            contentHost.Size = new Size(
                InstallerPalette.Scale(820),
                InstallerPalette.Scale(530)
            );
            contentHost.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left
                | AnchorStyles.Right;
            contentHost.BackColor = InstallerPalette.Canvas;
            mainPanel.Controls.Add(contentHost);

            // Margins of 28 on each side (28 + 764 + 28 = 820) and 14 top and bottom (14 + 502 +
            // 14 = 530) inside the host.
            contentCard = new PremiumSurfacePanel();
            contentCard.Location = new Point(
                InstallerPalette.Scale(28),
                InstallerPalette.Scale(14)
            );
            contentCard.Size = new Size(
                InstallerPalette.Scale(764),
                InstallerPalette.Scale(502)
            );
            contentCard.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left
                | AnchorStyles.Right;
            contentCard.FillColor = InstallerPalette.Surface;
            contentCard.BorderColor = InstallerPalette.Border;
            contentCard.Radius = 20;
            contentHost.Controls.Add(contentCard);

            // Each page sits at 16,16 and is 732 by 470 inside the 764 by 502 card, leaving 16 on
            // every side. All start hidden until ShowPage picks one.
            languagePage = CreatePage();
            welcomePage = CreatePage();
            optionsPage = CreatePage();
            readyPage = CreatePage();
            progressPage = CreatePage();
            finishPage = CreatePage();

            // The cards must exist before BuildLanguagePage, which sizes, places and subscribes to
            // them.
            languageRu = new LanguageOptionCard("ru", "Русский");
            languageKo = new LanguageOptionCard("ko", "한국어");
            languageEn = new LanguageOptionCard("en", "English");
            languageJa = new LanguageOptionCard("ja", "日本語");
            languageVi = new LanguageOptionCard("vi", "Tiếng Việt");
            languageTw = new LanguageOptionCard("zh-TW", "繁體中文");
            // Builds languageHeading, languageInstruction and languageHandoff, which
            // ApplySelectedLanguage and ApplyTypography write to. It therefore has to run before
            // either of them.
            BuildLanguagePage();

            welcomeHeading = CreateHeading(welcomePage, 32);
            welcomeBody = CreateBody(welcomePage, 42, 105, 648, 100);
            // Initial geometry only; ApplyWelcomePageLayout resets the welcome labels and this
            // card for the current mode.
            welcomeInfoCard = CreateSoftCard(welcomePage, 42, 236, 648, 174, InstallerPalette.AccentSoft, Color.FromArgb(181, 232, 219));
            welcomeInfoTitle = CreateCardTitle(welcomeInfoCard, 20, 20, 608, 28);
            welcomeInfoBody = CreateCardBody(welcomeInfoCard, 20, 58, 608, 96);

            optionsHeading = CreateHeading(optionsPage, 28);
            optionsBody = CreateBody(optionsPage, 42, 92, 648, 58);
            versionTitle = CreateFieldLabel(optionsPage, 42, 157);
            versionValue = CreateFieldValue(optionsPage, 230, 157, 460);
            versionValue.Text = Program.PublicVersion;

            locationTitle = CreateFieldLabel(optionsPage, 42, 211);
            // The text box is not added to the page directly. It is wrapped by InstallerPathField,
            // and that wrapper is what gets placed on optionsPage.
            locationValue = new TextBox();
                locationValue.ReadOnly = false;
                locationValue.TabStop = true;
            locationValue.Text = InstallerEngine.PreferredInstallDirectory;
            InstallerPathField pathField = new InstallerPathField(locationValue);
            pathField.Location = new Point(InstallerPalette.Scale(230), InstallerPalette.Scale(211));
            pathField.Size = new Size(InstallerPalette.Scale(326), InstallerPalette.Scale(44));
            optionsPage.Controls.Add(pathField);

            browseButton = new PremiumButton(PremiumButtonKind.Secondary);
            browseButton.Location = new Point(InstallerPalette.Scale(570), InstallerPalette.Scale(211));
            browseButton.Size = new Size(InstallerPalette.Scale(120), InstallerPalette.Scale(44));
            browseButton.Click += BrowseInstallLocation;
            optionsPage.Controls.Add(browseButton);

            languageTitle = CreateFieldLabel(optionsPage, 42, 265);
            languageValue = CreateFieldValue(optionsPage, 230, 265, 460);

            // On a fresh machine the shortcut box starts checked. With an existing installation it
            // mirrors whether that installation already has a desktop shortcut.
            desktopShortcut = new InstallerOptionCheckBox();
            desktopShortcut.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(326));
            desktopShortcut.Size = new Size(InstallerPalette.Scale(630), InstallerPalette.Scale(34));
            desktopShortcut.Checked = existingInstallation.Exists ? existingInstallation.DesktopShortcutExists : true;
            desktopShortcut.ForeColor = InstallerPalette.TextPrimary;
            desktopShortcut.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            optionsPage.Controls.Add(desktopShortcut);

            userDataNote = CreateBody(optionsPage, 42, 374, 648, 70);
            userDataNote.ForeColor = InstallerPalette.TextSecondary;

            readyHeading = CreateHeading(readyPage, 28);
            readyBody = CreateBody(readyPage, 42, 92, 648, 52);
            readySummaryCard = CreateSoftCard(readyPage, 42, 148, 648, 296, InstallerPalette.ControlSurface, Color.FromArgb(185, 198, 206));
            readySummary = new Label();
            readySummary.Location = new Point(InstallerPalette.Scale(20), InstallerPalette.Scale(18));
            readySummary.Size = new Size(InstallerPalette.Scale(608), InstallerPalette.Scale(258));
            readySummary.Font = InstallerTypography.Create(selectedLanguage, 15F);
            readySummary.ForeColor = InstallerPalette.TextSecondary;
            readySummary.AutoEllipsis = false;
            readySummary.TextAlign = ContentAlignment.TopLeft;
            readySummaryCard.Controls.Add(readySummary);

            progressHeading = CreateHeading(progressPage, 38);
            progressBody = CreateBody(progressPage, 42, 110, 648, 82);
            statusLabel = new Label();
            statusLabel.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(240));
            statusLabel.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(58));
            statusLabel.ForeColor = InstallerPalette.TextSecondary;
            statusLabel.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            progressPage.Controls.Add(statusLabel);

            progress = new PremiumActivityBar();
            progress.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(318));
            progress.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(14));
            progressPage.Controls.Add(progress);

            progressPolicy = CreateBody(progressPage, 42, 354, 648, 70);
            // Set again by ApplyOperationCopy on every language change.
            progressPolicy.Text = text.ProgressPolicy;
            progressPolicy.ForeColor = InstallerPalette.TextMuted;

            // Finish page layout: the glyph on the left at 42, and heading and body starting at
            // 152 to its right.
            successGlyph = new SuccessGlyph();
            successGlyph.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(38));
            finishPage.Controls.Add(successGlyph);

            finishHeading = new Label();
            finishHeading.Location = new Point(InstallerPalette.Scale(152), InstallerPalette.Scale(46));
            finishHeading.Size = new Size(InstallerPalette.Scale(538), InstallerPalette.Scale(56));
            finishHeading.Font = InstallerTypography.Create(selectedLanguage, 27F, FontStyle.Bold);
            finishHeading.ForeColor = InstallerPalette.TextPrimary;
            finishPage.Controls.Add(finishHeading);

            finishBody = CreateBody(finishPage, 152, 116, 538, 150);
            // Starts checked; FinishSetup reads it to decide whether to start the installed
            // application.
            launchAfter = new InstallerOptionCheckBox();
            launchAfter.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(298));
            launchAfter.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(36));
            launchAfter.Checked = true;
            launchAfter.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            launchAfter.ForeColor = InstallerPalette.TextPrimary;
            finishPage.Controls.Add(launchAfter);
            PremiumSurfacePanel finishCard = CreateSoftCard(finishPage, 42, 352, 648, 84, InstallerPalette.AccentSoft, Color.FromArgb(181, 232, 219));
            finishNoteText = CreateCardBody(finishCard, 18, 16, 612, 56);
            finishNoteText.Text = text.UserDataPreserved;

            // Keeps the ready-page summary in step with the shortcut choice and every edit of the
            // path. These handlers are attached only after every control RefreshReadySummary reads
            // has been created.
            desktopShortcut.CheckedChanged += delegate { RefreshReadySummary(); };
            locationValue.TextChanged += delegate { RefreshReadySummary(); };

            // ApplySelectedLanguage fills all captions, SelectLanguageCard highlights the initial
            // language, and ShowPage(0) reveals the language page. pageIndex is still 0 during the
            // first call, so the header is built for page 0.
            ApplySelectedLanguage();
            SelectLanguageCard(selectedLanguage);
            ShowPage(0);
        }

        /// <summary>
        /// Creates one hidden, white, full-size page inside contentCard. Visibility is left to
        /// ShowPage.
        /// </summary>
        private Panel CreatePage() {
            Panel page = new Panel();
            page.Location = new Point(InstallerPalette.Scale(16), InstallerPalette.Scale(16));
            page.Size = new Size(InstallerPalette.Scale(732), InstallerPalette.Scale(470));
            page.BackColor = Color.White;
            page.Visible = false;
            contentCard.Controls.Add(page);
            return page;
        }

        /// <summary>
        /// Inner card with a 14 radius and no shadow, unlike the outer content card with radius 20.
        /// Coordinates are unscaled and go through Scale here.
        /// </summary>
        private PremiumSurfacePanel CreateSoftCard(
            Panel page,
            int left,
            int top,
            int width,
            int height,
            Color fill,
            Color border
        ) {
            PremiumSurfacePanel card = new PremiumSurfacePanel();
            card.Location = new Point(InstallerPalette.Scale(left), InstallerPalette.Scale(top));
            card.Size = new Size(InstallerPalette.Scale(width), InstallerPalette.Scale(height));
            card.FillColor = fill;
            card.BorderColor = border;
            card.Radius = 14;
            card.DrawShadow = false;
            page.Controls.Add(card);
            return card;
        }

        /// <summary>
        /// Headings use a fixed left of 42 and width of 648, which leaves a 42 margin on the right
        /// of the 732-wide page. The font set here is replaced by ApplyTypography.
        /// </summary>
        private Label CreateHeading(Panel page, int top) {
            Label label = new Label();
            label.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(top));
            label.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(60));
            label.Font = InstallerTypography.Create(selectedLanguage, 28F, FontStyle.Bold);
            label.ForeColor = InstallerPalette.TextPrimary;
            page.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Secondary-colored body text at 15 pt. Callers give unscaled bounds, and the font is
        /// later replaced by ApplyTypography.
        /// </summary>
        private Label CreateBody(Panel page, int left, int top, int width, int height) {
            Label label = new Label();
            label.Location = new Point(InstallerPalette.Scale(left), InstallerPalette.Scale(top));
            label.Size = new Size(InstallerPalette.Scale(width), InstallerPalette.Scale(height));
            label.Font = InstallerTypography.Create(selectedLanguage, 15F);
            label.ForeColor = InstallerPalette.TextSecondary;
            page.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Bold 15 pt title placed inside a soft card rather than on a page.
        /// </summary>
        private Label CreateCardTitle(Panel card, int left, int top, int width, int height) {
            Label label = new Label();
            label.Location = new Point(InstallerPalette.Scale(left), InstallerPalette.Scale(top));
            label.Size = new Size(InstallerPalette.Scale(width), InstallerPalette.Scale(height));
            label.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            label.ForeColor = InstallerPalette.TextPrimary;
            card.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// 14 pt body text inside a soft card.
        /// </summary>
        private Label CreateCardBody(Panel card, int left, int top, int width, int height) {
            Label label = new Label();
            label.Location = new Point(InstallerPalette.Scale(left), InstallerPalette.Scale(top));
            label.Size = new Size(InstallerPalette.Scale(width), InstallerPalette.Scale(height));
            label.Font = InstallerTypography.Create(selectedLanguage, 14F);
            label.ForeColor = InstallerPalette.TextSecondary;
            card.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Bold left label for one options row, 172 by 44, vertically centered so it lines up with
        /// the 44-high value or path field in the same row.
        /// </summary>
        private Label CreateFieldLabel(Panel page, int left, int top) {
            Label label = new Label();
            label.Location = new Point(InstallerPalette.Scale(left), InstallerPalette.Scale(top));
            label.Size = new Size(InstallerPalette.Scale(172), InstallerPalette.Scale(44));
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            label.ForeColor = InstallerPalette.TextPrimary;
            page.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Value cell for an options row, with a 12-unit left padding so its text is indented
        /// inside the 44-high cell.
        /// </summary>
        private Label CreateFieldValue(Panel page, int left, int top, int width) {
            Label label = new Label();
            label.Location = new Point(InstallerPalette.Scale(left), InstallerPalette.Scale(top));
            label.Size = new Size(InstallerPalette.Scale(width), InstallerPalette.Scale(44));
            label.TextAlign = ContentAlignment.MiddleLeft;
            // The padding is scaled like the bounds, so the indent grows with the display scale.
            label.Padding = new Padding(InstallerPalette.Scale(12), 0, 0, 0);
            label.Font = InstallerTypography.Create(selectedLanguage, 15F);
            label.ForeColor = InstallerPalette.TextSecondary;
            page.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Lays out the language page: a heading and instruction, a three-by-two grid of cards, and
        /// a handoff note card. Columns sit at 42, 264 and 486, a 222 step made of a 204 card plus
        /// an 18 gap. Rows sit at 166 and 262, an 80 card plus 16.
        /// </summary>
        private void BuildLanguagePage() {
            languageHeading = new Label();
            languageHeading.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(38));
            languageHeading.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(48));
            languageHeading.Font = InstallerTypography.Create(selectedLanguage, 28F, FontStyle.Bold);
            languageHeading.ForeColor = InstallerPalette.TextPrimary;
            languagePage.Controls.Add(languageHeading);

            languageInstruction = new Label();
            languageInstruction.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(96));
            languageInstruction.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(52));
            languageInstruction.Font = InstallerTypography.Create(selectedLanguage, 15F);
            languageInstruction.ForeColor = InstallerPalette.TextSecondary;
            languagePage.Controls.Add(languageInstruction);

            languageEn.Size = new Size(InstallerPalette.Scale(204), InstallerPalette.Scale(80));
            languageEn.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(166));
            // Tab order runs English, Russian, Korean, then Japanese, Vietnamese and Traditional
            // Chinese, matching the reading order of the grid.
            languageEn.TabIndex = 0;
            languageEn.SelectionRequested += LanguageCardSelected;
            languagePage.Controls.Add(languageEn);

            languageRu.Size = new Size(InstallerPalette.Scale(204), InstallerPalette.Scale(80));
            languageRu.Location = new Point(InstallerPalette.Scale(264), InstallerPalette.Scale(166));
            languageRu.TabIndex = 1;
            languageRu.SelectionRequested += LanguageCardSelected;
            languagePage.Controls.Add(languageRu);

            languageKo.Size = new Size(InstallerPalette.Scale(204), InstallerPalette.Scale(80));
            languageKo.Location = new Point(InstallerPalette.Scale(486), InstallerPalette.Scale(166));
            languageKo.TabIndex = 2;
            languageKo.SelectionRequested += LanguageCardSelected;
            languagePage.Controls.Add(languageKo);
            languageJa.Size = new Size(InstallerPalette.Scale(204), InstallerPalette.Scale(80));
            languageJa.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(262));
            languageJa.TabIndex = 3;
            languageJa.SelectionRequested += LanguageCardSelected;
            languagePage.Controls.Add(languageJa);

            languageVi.Size = new Size(InstallerPalette.Scale(204), InstallerPalette.Scale(80));
            languageVi.Location = new Point(InstallerPalette.Scale(264), InstallerPalette.Scale(262));
            languageVi.TabIndex = 4;
            languageVi.SelectionRequested += LanguageCardSelected;
            languagePage.Controls.Add(languageVi);

            languageTw.Size = new Size(InstallerPalette.Scale(204), InstallerPalette.Scale(80));
            languageTw.Location = new Point(InstallerPalette.Scale(486), InstallerPalette.Scale(262));
            languageTw.TabIndex = 5;
            languageTw.SelectionRequested += LanguageCardSelected;
            languagePage.Controls.Add(languageTw);

            // Note card below the grid at 358; 358 + 96 = 454 fits inside the 470-high page.
            PremiumSurfacePanel handoffCard = CreateSoftCard(
                languagePage, 42, 358, 648, 96,
                InstallerPalette.AccentSoft, Color.FromArgb(181, 232, 219));
            languageHandoff = CreateCardBody(handoffCard, 18, 18, 612, 60);
        }

        /// <summary>
        /// Handles a click on any language card. Senders that are not a LanguageOptionCard are
        /// ignored. The new code is stored first because SelectLanguageCard and
        /// ApplySelectedLanguage both read it. The rail is then given page 0, since the cards only
        /// exist on that page.
        /// </summary>
        private void LanguageCardSelected(object sender, EventArgs e) {
            LanguageOptionCard selectedCard = sender as LanguageOptionCard;
            if (selectedCard == null) {
                return;
            }

            selectedLanguage = selectedCard.LanguageCode;
            SelectLanguageCard(selectedLanguage);
            ApplySelectedLanguage();
            brandRail.SetOperationMode(operationMode);
            brandRail.SetState(0, selectedLanguage);
        }

        /// <summary>
        /// Exactly one card is marked when the code matches one of the six. A code outside that set
        /// leaves no card marked.
        /// </summary>
        private void SelectLanguageCard(string language) {
            languageRu.Selected = (language == "ru");
            languageKo.Selected = (language == "ko");
            languageEn.Selected = (language == "en");
            languageJa.Selected = (language == "ja");
            languageVi.Selected = (language == "vi");
            languageTw.Selected = (language == "zh-TW");
        }

        /// <summary>
        /// Re-localizes the whole form. text must be replaced first because every later step reads
        /// it. ApplyOperationCopy sets the page headings before UpdateHeader runs, because
        /// CurrentPageTitle reads those labels for pages 2 to 5.
        /// </summary>
        private void ApplySelectedLanguage() {
            text = LocalizedText.ForLanguage(selectedLanguage);
            ApplyTypography();

            languageHeading.Text = text.LanguageHeading;
            languageInstruction.Text = text.LanguageInstruction;
            languageHandoff.Text = text.LanguageHandoff;

            ApplyOperationCopy();
            ApplyWelcomePageLayout();
            versionTitle.Text = text.VersionLabel;
            locationTitle.Text = text.InstallLocationLabel;
            locationValue.AccessibleName = text.InstallLocationLabel;
            // A path field left blank is refilled with the engine's preferred directory, so the
            // summary and validation never start from an empty path.
            if (string.IsNullOrWhiteSpace(locationValue.Text)) {
                locationValue.Text = InstallerEngine.PreferredInstallDirectory;
            }
            browseButton.Text = text.BrowseButton;
            languageTitle.Text = text.LanguageLabel;
            // The language row shows the language's own name (its autonym), taken from
            // LocalizedText.
            languageValue.Text = LocalizedText.Autonym(selectedLanguage);
            desktopShortcut.Text = text.DesktopShortcutLabel;
            userDataNote.Text = text.UserDataPreserved;
            launchAfter.Text = text.LaunchLabel;
            finishNoteText.Text = text.UserDataPreserved;
            RefreshReadySummary();
            UpdateHeader();
            UpdateNavigation();
        }

        /// <summary>
        /// Positions the welcome heading, body and info card. In every mode except FreshInstall the
        /// heading starts at 24 and gets 104 of height instead of 60, and the body moves down to
        /// 142 and shrinks to 76. The info card keeps the same bounds in both cases.
        /// </summary>
        private void ApplyWelcomePageLayout() {
            bool maintenance = operationMode != InstallOperationMode.FreshInstall;
            welcomeHeading.AutoEllipsis = false;
            welcomeHeading.TextAlign = ContentAlignment.TopLeft;
            if (maintenance) {
                welcomeHeading.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(24));
                welcomeHeading.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(104));
                welcomeBody.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(142));
                welcomeBody.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(76));
                welcomeInfoCard.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(236));
                welcomeInfoCard.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(174));
            } else {
                welcomeHeading.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(32));
                welcomeHeading.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(60));
                welcomeBody.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(105));
                welcomeBody.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(100));
                welcomeInfoCard.Location = new Point(InstallerPalette.Scale(42), InstallerPalette.Scale(236));
                welcomeInfoCard.Size = new Size(InstallerPalette.Scale(648), InstallerPalette.Scale(174));
            }
        }

        /// <summary>
        /// Falls back to the localized unknown-version label when there is no existing installation
        /// or its DisplayVersion is blank.
        /// </summary>
        private string InstalledVersionText() {
            if (!existingInstallation.Exists
                || string.IsNullOrWhiteSpace(existingInstallation.DisplayVersion)) {
                return text.UnknownVersionLabel;
            }

            return existingInstallation.DisplayVersion;
        }

        /// <summary>
        /// Three lines, each label + separator + value: installed version, this setup's version,
        /// and install location. A null InstallDirectory on the existing installation falls back to
        /// the preferred directory; an empty string is shown as it is.
        /// </summary>
        private string MaintenanceInfoText() {
            return text.InstalledVersionLabel + text.SummarySeparator +
                InstalledVersionText() + Environment.NewLine +
                text.SetupVersionLabel + text.SummarySeparator +
                Program.PublicVersion + Environment.NewLine +
                text.InstallLocationLabel + text.SummarySeparator +
                (existingInstallation.InstallDirectory ?? InstallerEngine.PreferredInstallDirectory);
        }

        /// <summary>
        /// Writes all mode-dependent captions. Reinstall and Update have their own copy for every
        /// page. The two blocked modes replace only the welcome texts, and FreshInstall builds its
        /// info card from the current path, then both take the fresh copy for the later pages.
        /// After the branches, readyBody and progressBody are overwritten with the prerequisite
        /// notice in every mode, so the notice is the text those two labels end up showing.
        /// </summary>
        private void ApplyOperationCopy() {
            if (operationMode == InstallOperationMode.Reinstall) {
                // The reinstall heading is formatted with the installed version, while the update
                // heading below is formatted with this setup's version.
                welcomeHeading.Text = string.Format(
                    CultureInfo.CurrentCulture,
                    text.AlreadyInstalledHeading,
                    InstalledVersionText()
                );
                welcomeBody.Text = text.AlreadyInstalledBody;
                welcomeInfoTitle.Text = text.CurrentInstallInfoTitle;
                welcomeInfoBody.Text = MaintenanceInfoText();

                optionsHeading.Text = text.ReinstallOptionsHeading;
                optionsBody.Text = text.ReinstallOptionsBody;
                readyHeading.Text = text.ReinstallReadyHeading;
                readyBody.Text = text.ReinstallReadyBody;
                progressHeading.Text = text.ReinstallProgressHeading;
                progressBody.Text = text.ReinstallProgressBody;
                statusLabel.Text = text.ReinstallPreparing;
                finishHeading.Text = text.ReinstallFinishHeading;
                // The mode's finish text and the user-data note are joined with a blank line.
                finishBody.Text = text.ReinstallFinishBody + "\r\n\r\n" + text.UserDataPreserved;
            } else if (operationMode == InstallOperationMode.Update) {
                welcomeHeading.Text = string.Format(
                    CultureInfo.CurrentCulture,
                    text.UpdateHeading,
                    Program.PublicVersion
                );
                welcomeBody.Text = text.UpdateBody;
                welcomeInfoTitle.Text = text.CurrentInstallInfoTitle;
                welcomeInfoBody.Text = MaintenanceInfoText();

                optionsHeading.Text = text.UpdateOptionsHeading;
                optionsBody.Text = text.UpdateOptionsBody;
                readyHeading.Text = text.UpdateReadyHeading;
                readyBody.Text = text.UpdateReadyBody;
                progressHeading.Text = text.UpdateProgressHeading;
                progressBody.Text = text.UpdateProgressBody;
                statusLabel.Text = text.UpdatePreparing;
                finishHeading.Text = text.UpdateFinishHeading;
                finishBody.Text = text.UpdateFinishBody + "\r\n\r\n" + text.UserDataPreserved;
            } else if (operationMode == InstallOperationMode.DowngradeBlocked) {
                welcomeHeading.Text = text.DowngradeHeading;
                welcomeBody.Text = text.DowngradeBody;
                welcomeInfoTitle.Text = text.CurrentInstallInfoTitle;
                welcomeInfoBody.Text = MaintenanceInfoText();
                ApplyFreshOperationCopy();
            } else if (operationMode == InstallOperationMode.UnknownVersionBlocked) {
                welcomeHeading.Text = text.UnknownVersionHeading;
                welcomeBody.Text = text.UnknownVersionBody;
                welcomeInfoTitle.Text = text.CurrentInstallInfoTitle;
                welcomeInfoBody.Text = MaintenanceInfoText();
                ApplyFreshOperationCopy();
            } else {
                welcomeHeading.Text = text.WelcomeHeading;
                welcomeBody.Text = text.WelcomeBody;
                // Fresh-install info card: path, version label and data note. The path is the
                // box's text at the moment of this call, so it changes only when
                // ApplySelectedLanguage runs again.
                welcomeInfoTitle.Text = text.InstallLocationLabel + "  ·  " + text.VersionLabel;
                welcomeInfoBody.Text = locationValue.Text + Environment.NewLine +
                    Program.PublicVersionLabel + Environment.NewLine + text.UserDataPreserved;
                ApplyFreshOperationCopy();
            }

            progressPolicy.Text = text.ProgressPolicy;
            // The notice comes from PrerequisiteText by language and the "notice" key.
            readyBody.Text = PrerequisiteText.Get(selectedLanguage, "notice");
            progressBody.Text = PrerequisiteText.Get(selectedLanguage, "notice");
        }

        /// <summary>
        /// Captions for a plain install, used by FreshInstall and by both blocked modes for the
        /// options, ready, progress and finish pages.
        /// </summary>
        private void ApplyFreshOperationCopy() {
            optionsHeading.Text = text.OptionsHeading;
            optionsBody.Text = text.OptionsBody;
            readyHeading.Text = text.ReadyHeading;
            readyBody.Text = text.ReadyBody;
            progressHeading.Text = text.ProgressHeading;
            progressBody.Text = text.ProgressBody;
            statusLabel.Text = text.Preparing;
            finishHeading.Text = text.FinishHeading;
            finishBody.Text = text.FinishBody + "\r\n\r\n" + text.UserDataPreserved;
        }

        /// <summary>
        /// Fonts depend on the language code, so every font is rebuilt here on each language
        /// change. The sizes and styles match what the constructor and the Create helpers first
        /// set, so changing one size means changing it in both places.
        /// </summary>
        private void ApplyTypography() {
            Font = InstallerTypography.Create(selectedLanguage, 15F);
            headerEyebrow.Font = InstallerTypography.Create(selectedLanguage, 13F, FontStyle.Bold);
            headerTitle.Font = InstallerTypography.Create(selectedLanguage, 25F, FontStyle.Bold);
            headerSubtitle.Font = InstallerTypography.Create(selectedLanguage, 14F);
            footerVersion.Font = InstallerTypography.Create(selectedLanguage, 13F);
            languageHeading.Font = InstallerTypography.Create(selectedLanguage, 28F, FontStyle.Bold);
            languageInstruction.Font = InstallerTypography.Create(selectedLanguage, 15F);
            languageHandoff.Font = InstallerTypography.Create(selectedLanguage, 14F);
            welcomeHeading.Font = InstallerTypography.Create(selectedLanguage, 28F, FontStyle.Bold);
            welcomeBody.Font = InstallerTypography.Create(selectedLanguage, 15F);
            welcomeInfoTitle.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            welcomeInfoBody.Font = InstallerTypography.Create(selectedLanguage, 14F);
            optionsHeading.Font = InstallerTypography.Create(selectedLanguage, 28F, FontStyle.Bold);
            optionsBody.Font = InstallerTypography.Create(selectedLanguage, 15F);
            versionTitle.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            versionValue.Font = InstallerTypography.Create(selectedLanguage, 15F);
            locationTitle.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            locationValue.Font = InstallerTypography.Create(selectedLanguage, 15F);
            browseButton.Font = InstallerTypography.Create(selectedLanguage, 14F, FontStyle.Bold);
            languageTitle.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            languageValue.Font = InstallerTypography.Create(selectedLanguage, 15F);
            desktopShortcut.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            userDataNote.Font = InstallerTypography.Create(selectedLanguage, 15F);
            readyHeading.Font = InstallerTypography.Create(selectedLanguage, 28F, FontStyle.Bold);
            readyBody.Font = InstallerTypography.Create(selectedLanguage, 15F);
            readySummary.Font = InstallerTypography.Create(selectedLanguage, 15F);
            progressHeading.Font = InstallerTypography.Create(selectedLanguage, 28F, FontStyle.Bold);
            progressBody.Font = InstallerTypography.Create(selectedLanguage, 15F);
            statusLabel.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            progressPolicy.Font = InstallerTypography.Create(selectedLanguage, 15F);
            finishHeading.Font = InstallerTypography.Create(selectedLanguage, 27F, FontStyle.Bold);
            finishBody.Font = InstallerTypography.Create(selectedLanguage, 15F);
            launchAfter.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            finishNoteText.Font = InstallerTypography.Create(selectedLanguage, 14F);
            backButton.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            nextButton.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            cancelButton.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
        }

        /// <summary>
        /// Ready-page text: version and path each on an indented line of their own with blank lines
        /// between, then language and desktop-shortcut rows in label + separator + value form. The
        /// path is trimmed here for display only.
        /// </summary>
        private void RefreshReadySummary() {
            readySummary.Text = text.VersionLabel + "\r\n    " + Program.PublicVersion + "\r\n\r\n" +
                text.InstallLocationLabel + "\r\n    " + locationValue.Text.Trim() + "\r\n\r\n" +
                text.LanguageLabel + text.SummarySeparator + LocalizedText.Autonym(selectedLanguage) + "\r\n" +
                text.DesktopSummaryLabel + text.SummarySeparator + (desktopShortcut.Checked ? text.DesktopEnabled : text.DesktopDisabled);
        }

        /// <summary>
        /// Header title per page. Page 0 uses the language heading. Page 1 depends on the mode, and
        /// both blocked modes share the version-check title. Pages 2 to 4 reuse their
        /// already-localized heading labels, and any other index falls through to the finish
        /// heading.
        /// </summary>
        private string CurrentPageTitle() {
            if (pageIndex == 0) {
                return text.LanguageHeading;
            }
            if (pageIndex == 1) {
                if (operationMode == InstallOperationMode.Reinstall) {
                    return text.ReinstallPageTitle;
                }
                if (operationMode == InstallOperationMode.Update) {
                    return text.UpdatePageTitle;
                }
                if (operationMode == InstallOperationMode.DowngradeBlocked
                    || operationMode == InstallOperationMode.UnknownVersionBlocked) {
                    return text.VersionCheckPageTitle;
                }
                return text.WelcomeHeading;
            }
            if (pageIndex == 2) {
                return optionsHeading.Text;
            }
            if (pageIndex == 3) {
                return readyHeading.Text;
            }
            if (pageIndex == 4) {
                return progressHeading.Text;
            }
            return finishHeading.Text;
        }

        /// <summary>
        /// Also sets the window title. The eyebrow shows the maintenance text only on the welcome
        /// page in a mode other than FreshInstall.
        /// </summary>
        private void UpdateHeader() {
            if (pageIndex == 0) {
                Text = text.LanguageWindowTitle;
                headerEyebrow.Text = text.LanguageEyebrow;
                headerTitle.Text = Program.ProductName;
                headerSubtitle.Text = "01 / 06";
            } else {
                Text = text.WindowTitle;
                headerEyebrow.Text = pageIndex == 1 && operationMode != InstallOperationMode.FreshInstall
                    ? text.MaintenanceEyebrow
                    : text.SecurityEyebrow;
                headerTitle.Text = CurrentPageTitle();
                // One-based, two-digit counter: pageIndex 3 gives "4", padded to "04", producing
                // "04 / 06".
                headerSubtitle.Text = (pageIndex + 1).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0') + " / 06";
            }
            brandRail.SetOperationMode(operationMode);
            brandRail.SetState(pageIndex, selectedLanguage);
        }

        /// <summary>
        /// Clamps the index into 0..5, so ShowPage(6) shows page 5 and ShowPage(-1) shows page 0.
        /// It then sets visibility on all six panels and refreshes the header and buttons.
        /// </summary>
        private void ShowPage(int index) {
            pageIndex = Math.Max(0, Math.Min(5, index));
            languagePage.Visible = (pageIndex == 0);
            welcomePage.Visible = (pageIndex == 1);
            optionsPage.Visible = (pageIndex == 2);
            readyPage.Visible = (pageIndex == 3);
            progressPage.Visible = (pageIndex == 4);
            finishPage.Visible = (pageIndex == 5);
            Panel current = pageIndex == 0 ? languagePage : (pageIndex == 1 ? welcomePage : (pageIndex == 2 ? optionsPage : (pageIndex == 3 ? readyPage : (pageIndex == 4 ? progressPage : finishPage))));
            // The page panels overlap exactly, so the one being shown is also raised above its
            // siblings.
            current.BringToFront();
            UpdateHeader();
            UpdateNavigation();
        }

        /// <summary>
        /// Decides which footer buttons show, their captions, and which respond to Enter
        /// (AcceptButton) and Esc (CancelButton), by page and mode. The first matching case
        /// returns; the default case covers a FreshInstall welcome page and pages 2 and 3.
        /// </summary>
        private void UpdateNavigation() {
            footerVersion.Visible = (pageIndex != 0);
            // The back button's kind is reset on every call because the reinstall welcome page
            // turns it into a Danger button. Without the reset, that style would carry over to
            // later pages.
            backButton.Kind = PremiumButtonKind.Secondary;

            // The language page has no Back; Next reads Continue.
            if (pageIndex == 0) {
                backButton.Visible = false;
                nextButton.Visible = true;
                cancelButton.Visible = true;
                nextButton.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
                cancelButton.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
                nextButton.Text = text.ContinueButton;
                cancelButton.Text = text.CancelButton;
                AcceptButton = nextButton;
                CancelButton = cancelButton;
                return;
            }

            nextButton.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            cancelButton.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);
            backButton.Font = InstallerTypography.Create(selectedLanguage, 15F, FontStyle.Bold);

            // On the reinstall welcome page, Back becomes Uninstall, and BackClicked hands over to
            // the existing uninstaller.
            if (pageIndex == 1 && operationMode == InstallOperationMode.Reinstall) {
                backButton.Visible = true;
                backButton.Kind = PremiumButtonKind.Danger;
                backButton.Text = text.UninstallButton;
                nextButton.Visible = true;
                nextButton.Text = text.ReinstallButton;
                cancelButton.Visible = true;
                cancelButton.Text = text.CancelButton;
                AcceptButton = nextButton;
                CancelButton = cancelButton;
                return;
            }

            // The update welcome page offers only Update and Cancel.
            if (pageIndex == 1 && operationMode == InstallOperationMode.Update) {
                backButton.Visible = false;
                nextButton.Visible = true;
                nextButton.Text = text.UpdateButton;
                cancelButton.Visible = true;
                cancelButton.Text = text.CancelButton;
                AcceptButton = nextButton;
                CancelButton = cancelButton;
                return;
            }

            // Blocked modes offer a single Close button. NextClicked closes with exit code 0, and
            // Esc is unbound.
            if (pageIndex == 1 && (operationMode == InstallOperationMode.DowngradeBlocked
                || operationMode == InstallOperationMode.UnknownVersionBlocked)) {
                backButton.Visible = false;
                cancelButton.Visible = false;
                nextButton.Visible = true;
                nextButton.Text = text.CloseButton;
                AcceptButton = nextButton;
                CancelButton = null;
                return;
            }

            // During installation every footer button is hidden and Enter and Esc are unbound, so
            // the user cannot navigate until the worker reports.
            if (pageIndex == 4) {
                backButton.Visible = false;
                nextButton.Visible = false;
                cancelButton.Visible = false;
                AcceptButton = null;
                CancelButton = null;
                return;
            }

            // The finish page offers only Finish, handled by FinishSetup.
            if (pageIndex == 5) {
                backButton.Visible = false;
                cancelButton.Visible = false;
                nextButton.Visible = true;
                nextButton.Text = text.FinishButton;
                AcceptButton = nextButton;
                CancelButton = null;
                return;
            }

            backButton.Visible = true;
            cancelButton.Visible = true;
            nextButton.Visible = true;
            backButton.Text = text.BackButton;
            cancelButton.Text = text.CancelButton;
            // On the ready page, Next is labeled by mode: Reinstall, Update, or Install for every
            // other mode.
            if (pageIndex == 3) {
                nextButton.Text = operationMode == InstallOperationMode.Reinstall
                    ? text.ReinstallButton
                    : (operationMode == InstallOperationMode.Update ? text.UpdateButton : text.InstallButton);
            } else {
                nextButton.Text = text.NextButton;
            }
            AcceptButton = nextButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Opens a folder picker at the typed directory if it exists, otherwise at its nearest
        /// existing ancestor. For example, with "C:\A\B\C" where only "C:\A" exists, the loop steps
        /// to "C:\A\B" and then "C:\A". A blank path, or one with no existing ancestor, leaves the
        /// picker at its default.
        /// </summary>
        private void BrowseInstallLocation(object sender, EventArgs e) {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
                dialog.Description = text.BrowseDialogTitle;
                dialog.ShowNewFolderButton = true;
                string currentDirectory = locationValue.Text.Trim();
                if (Directory.Exists(currentDirectory)) {
                    dialog.SelectedPath = currentDirectory;
                } else {
                    string parentDirectory = currentDirectory;
                    try {
                        // Stops when GetDirectoryName yields an empty string or null, which it
                        // does past the root or for a bare name.
                        while (!string.IsNullOrEmpty(parentDirectory)
                            && !Directory.Exists(parentDirectory)) {
                            parentDirectory = Path.GetDirectoryName(parentDirectory);
                        }
                    }
                    catch (ArgumentException) {
                        // A path with characters not allowed in paths has no ancestor to open at.
                        parentDirectory = null;
                    }
                    if (!string.IsNullOrEmpty(parentDirectory)) {
                        dialog.SelectedPath = parentDirectory;
                    }
                }
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    locationValue.Text = dialog.SelectedPath;
                    // Moves the caret to the end so the end of a long path stays in view.
                    locationValue.SelectionStart = locationValue.TextLength;
                }
            }
        }

        /// <summary>
        /// Hands the typed path to the engine for normalization and checking. On success it writes
        /// the normalized path back to the box, which refreshes the summary through TextChanged,
        /// and records it with SetInstallDirectory. Any exception is shown with its message, focus
        /// returns to the selected path, and false keeps the user on the options page.
        /// </summary>
        private bool ValidateInstallLocation() {
            try {
                string normalized = InstallerEngine.NormalizeAndValidateInstallDirectory(
                    locationValue.Text,
                    true
                );
                locationValue.Text = normalized;
                InstallerEngine.SetInstallDirectory(normalized);
                return true;
            }
            catch (Exception exception) {
                MessageBox.Show(
                    text.InvalidInstallLocation + Environment.NewLine + Environment.NewLine +
                    exception.Message,
                    text.WindowTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                locationValue.Focus();
                locationValue.SelectAll();
                return false;
            }
        }

        /// <summary>
        /// Moves forward one page. Page 0 re-applies the language before leaving. Blocked modes
        /// close from page 1. Page 2 advances only after the path validates, page 3 starts the
        /// install and page 5 finishes. Page 4 has no case, and its buttons are hidden anyway.
        /// </summary>
        private void NextClicked(object sender, EventArgs e) {
            if (pageIndex == 0) {
                ApplySelectedLanguage();
                ShowPage(1);
            } else if (pageIndex == 1) {
                if (operationMode == InstallOperationMode.DowngradeBlocked
                    || operationMode == InstallOperationMode.UnknownVersionBlocked) {
                    ProcessExitCode = 0;
                    Close();
                    return;
                }
                ShowPage(2);
            } else if (pageIndex == 2) {
                if (!ValidateInstallLocation()) {
                    return;
                }
                // The summary is rebuilt from the normalized path before the ready page is shown.
                RefreshReadySummary();
                ShowPage(3);
            } else if (pageIndex == 3) {
                BeginInstall();
            } else if (pageIndex == 5) {
                FinishSetup();
            }
        }

        /// <summary>
        /// Does nothing during installation, on the language page, and on the progress and finish
        /// pages, so an install cannot be stepped back out of.
        /// </summary>
        private void BackClicked(object sender, EventArgs e) {
            if (installationInProgress || pageIndex <= 0 || pageIndex >= 4) {
                return;
            }
            // On a reinstall welcome page this button is Uninstall. If the uninstaller launches,
            // setup closes with 0. If the launch fails, the error is logged and shown, and the
            // wizard stays open on the same page.
            if (pageIndex == 1 && operationMode == InstallOperationMode.Reinstall) {
                try {
                    InstallerEngine.LaunchExistingUninstaller(existingInstallation, selectedLanguage);
                    ProcessExitCode = 0;
                    Close();
                }
                catch (Exception exception) {
                    InstallerEngine.WriteLog("maintenance-uninstall-launch-failure", exception.ToString());
                    MessageBox.Show(
                        text.UninstallerMissing + Environment.NewLine + Environment.NewLine +
                        exception.Message,
                        text.WindowTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
                return;
            }
            ShowPage(pageIndex - 1);
        }

        /// <summary>
        /// Ignored while installing. Otherwise it closes with 0 if an install has already
        /// completed, else 2.
        /// </summary>
        private void CancelClicked(object sender, EventArgs e) {
            if (installationInProgress) {
                return;
            }
            ProcessExitCode = installationCompleted ? 0 : 2;
            Close();
        }

        /// <summary>
        /// The guard stops a second start if the ready page's button is pressed again. The flag is
        /// set before ShowPage(4) so that, from this point, Back, Cancel and closing the form all
        /// do nothing.
        /// </summary>
        private void BeginInstall() {
            if (installationInProgress) {
                return;
            }

            installationInProgress = true;
            statusLabel.Text = operationMode == InstallOperationMode.Reinstall ? text.ReinstallPreparing
                : operationMode == InstallOperationMode.Update ? text.UpdatePreparing : text.Preparing;
            progress.StartActivity();
            ShowPage(4);

            // LaunchAfterInstall is always false here; starting the application is left to
            // FinishSetup, which reads the launchAfter box.
            InstallOptions options = new InstallOptions();
            options.CreateDesktopShortcut = desktopShortcut.Checked;
            options.LaunchAfterInstall = false;
            options.Silent = false;
            options.UiLanguage = selectedLanguage;
            options.OperationMode = operationMode;
            // The ready page is reached only through ValidateInstallLocation or after a failed
            // install, so this text is the normalized path.
            options.InstallDirectory = locationValue.Text;

            // DoWork runs InstallerEngine.Install off the UI thread, passing UpdateStatus as its
            // progress callback. An exception thrown by Install arrives as e.Error in
            // RunWorkerCompleted, which BackgroundWorker raises on the UI thread because the
            // worker is started from it.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate {
                InstallerEngine.Install(options, UpdateStatus);
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e) {
                // The flag is cleared before any page change or dialog, so the form can navigate
                // and close again.
                installationInProgress = false;

                if (e.Error == null) {
                    ProcessExitCode = 0;
                    installationCompleted = true;
                    progress.CompleteActivity();
                    ShowPage(5);
                } else {
                    // On failure: exit code 1, the full exception logged, the bar marked as failed
                    // and the message shown, then a return to the ready page so the user can
                    // retry. Cancelling from there rewrites the code to 2.
                    ProcessExitCode = 1;
                    InstallerEngine.WriteLog("ui-install-failure", e.Error.ToString());
                    progress.FailActivity();
                    MessageBox.Show(
                        this,
                        text.InstallFailed + Environment.NewLine + Environment.NewLine + e.Error.Message,
                        text.WindowTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                    ShowPage(3);
                }

                // The worker disposes itself once it has reported.
                worker.Dispose();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Starts the installed application if the box is checked. A launch failure is logged and
        /// shown as a warning, but setup still closes with 0 because the install itself succeeded.
        /// </summary>
        private void FinishSetup() {
            if (launchAfter.Checked) {
                try {
                    InstallerEngine.LaunchInstalledApplication();
                }
                catch (Exception exception) {
                    InstallerEngine.WriteLog("post-install-launch-failure", exception.ToString());
                    MessageBox.Show(
                        text.LaunchFailed + Environment.NewLine + Environment.NewLine +
                        exception.Message,
                        text.WindowTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                }
            }
            ProcessExitCode = 0;
            Close();
        }

        /// <summary>
        /// Cancels every close attempt while the worker is running, including the title-bar close
        /// button.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            if (installationInProgress) {
                e.Cancel = true;
                return;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Called by the engine from the worker thread. BeginInvoke posts the update to the UI
        /// thread without making the worker wait. Refresh repaints the label at once, so each
        /// status message appears as soon as it arrives.
        /// </summary>
        private void UpdateStatus(string message) {
            if (InvokeRequired) {
                BeginInvoke(new Action<string>(UpdateStatus), message);
                return;
            }
            statusLabel.Text = message;
            statusLabel.Refresh();
        }
    }
}
