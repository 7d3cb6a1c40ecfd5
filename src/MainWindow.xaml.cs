/*
 * Builds the main window of a WPF video application. The window imports video through OpenCvSharp,
 * lets the user mark tracks on frames, previews and exports the result, and checks a licence or
 * account before work starts. The constructor creates every helper object and page, loads the
 * XAML, hooks window closing, sends a start-up analytics event, loads settings and then calls
 * Init. Init resets state, subscribes the window's slot methods to the helpers' events and panel
 * mouse events, and puts the credit verification page in the main frame.
 * RemoveApplicationEventListeners detaches each subscription that SetUpApplicationEventListeners
 * adds, so the two lists must be kept in step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading;

using OpenCvSharp;
using OpenCvSharp.Extensions;

using System.ComponentModel;
using System.Management;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;

using DeviceId;

namespace GalbeLor {
    public partial class MainWindow : System.Windows.Window {
        // Objects
        Encgen                  EncgenObj;
        ImportVideo             ImportVideoObj;
        VideoClipGUI            VideoClipGuiObj;
        VideoTracksGUI          VideoTracksGuiObj;
        WaitingBar              waitingBarObj;
        CreditVerification      CreditVerificationObj;
        ExportingVideo          exportVideoObj;
        VideoLoader             videoLoaderObj;
        /// <summary>
        /// The constructor starts none of these worker threads; it only sets two of them to null,
        /// which is already their default.
        /// </summary>
        Thread                  exportVideoObjThread;
        StructSelectObject      tmpSelectObj;
        Thread                  bgLoaderObjThread;
        /// <summary>
        /// CommunicationObj carries the export, sign-in, credit and update responses, while
        /// analytics has its own Communication instance and thread field below.
        /// </summary>
        Communication           CommunicationObj;
        Thread                  CommObjThread;
        ProxySettingsStruct     ProxySettingsStructObj;

        Communication           AnalyticsCommunicationObj;
        Thread                  AnalyticsCommObjThread;

        // Windows
        ProxySettings           ProxySettingsObj;
        Tracking                trackingObj;
        Preview                 previewObj;

        // Attributes
        Process                 fileProcess;
        OpenCvSharp.Rect        trackPositionRect;
        OpenCvSharp.Rect        previousRectangle;
        int                     currentLevel;
        /// <summary>
        /// The constructor sets this to true, so video starts out paused.
        /// </summary>
        bool                    PauseVideo     { get; set; }
        bool                    ImageDisplayed = false;

        // Export
        System.Windows.Forms.SaveFileDialog exportFile;
        string                              ExportURL { get; set; }

        // Import
        string                              ImportURL { get; set; }

        double  TotalFileDuration = -1;

        /// <summary>
        /// Only a default; the constructor replaces it with a path in the running assembly's
        /// folder.
        /// </summary>
        string  ConfigFileName = "config.fa";
        string  TempVideoFilename = "tmp.avi";
        string  TempRecorderFilename = "tmp2.avi";
        string  BasePath = "";
        /// <summary>
        /// A readonly field can still be assigned in the constructor, so this literal survives only
        /// if reading the assembly version throws.
        /// </summary>
        readonly string  APPVERSION = "5.0.0";

        readonly double  CoordinateResizeWidth = 320;
        readonly double  CoordinateResizeHeight = 240;

        string          registerWebpageUrl = "https://identitycloak.example";
        Mat             previousMImg;
        int             ImportVideoType = 0;

        bool            ExportThreadStarted { get; set; }
        bool            ManualBlurCheck { get; set; }
        bool            firstTimeCreditCheck = false;
        bool            UpdateStatus = false;

        string          locMac = System.String.Empty;
        string          Analytics = System.String.Empty;
        bool            AnalyticsStatus = true;
        bool            UpdateCheck = true;

        /// <summary>
        /// Mainwindow loads with all the necessary initialization
        /// </summary>
        public MainWindow() {
            // Initialize GUI
            CommObjThread = null;
            exportVideoObjThread = null;

            // Window
            previewObj = new Preview();
            trackingObj = new Tracking();

            // Export
            exportFile = new System.Windows.Forms.SaveFileDialog();

            // Video
            videoLoaderObj      = new VideoLoader();

            // Operations GUI
            ImportVideoObj      = new ImportVideo();
            // Every helper must exist before Init runs, because SetUpApplicationEventListeners
            // reaches into each one to subscribe, and a null here would throw there.
            VideoClipGuiObj     = new VideoClipGUI();
            exportVideoObj      = new ExportingVideo();
            CommunicationObj    = new Communication();
            // A second Communication instance, separate from CommunicationObj; the only event of
            // it that this window subscribes to is the analytics response.
            AnalyticsCommunicationObj = new Communication();

            VideoTracksGuiObj   = new VideoTracksGUI();
            EncgenObj           = new Encgen();

            // Starts with false, 80 and empty strings as its initial values.
            ProxySettingsStructObj  = new ProxySettingsStruct(false, "", 80, "", "");

            PauseVideo = true;
            ManualBlurCheck = false;
            firstTimeCreditCheck = false;

            try {
                APPVERSION = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch {}

            // Location is the full path of the running assembly, so for C:\App\app.exe BasePath is
            // C:\App and the config path no longer depends on the working directory.
            BasePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            ConfigFileName = BasePath + "/config.fa";
            ExportURL = string.Empty;

            // Selection state starts with three false flags, an empty string and 15.
            tmpSelectObj        = new StructSelectObject(false, false, false, "", 15);
            // Created before InitializeComponent and Init, because Init shows this page and
            // subscribes to its sub-objects' events.
            CreditVerificationObj = new CreditVerification();

            // InitializeComponent builds the XAML tree, including MainFrame, which Init assigns;
            // it must therefore run before Init.
            InitializeComponent();

            Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);

            // This runs before LoadSettings, so any values LoadSettings reads are not yet applied
            // when the start-up event is sent.
            AnalyticsData("Starting Application", false);
            LoadSettings();
            // Init comes last so that settings are loaded before the licence check runs.
            Init();
        }

        /// <summary>
        /// Prepares the window once per construction: resets values, wires events, shows the
        /// verification page, sets the offline product key and then takes either the online licence
        /// path or the demo path.
        /// </summary>
        private void Init()
        {
            ResetValues();

            // Init must run only once, because a second call would add every handler again and
            // each slot would then fire twice per event.
            SetUpApplicationEventListeners();

            // Set and show Credit Verification Page
            MainFrame.Content = CreditVerificationObj;

            // A failure in generating the serial or in setting it is caught and shown in a message
            // box, and start-up then continues to the licence check.
            try {
                CreditVerificationObj.SetOfflineProductKey(EncgenObj.GenerateSerial());
            }
            catch(Exception) {
                CustomMessageBox("Error", "Code 13!", 0, true);
            }

            // Check License key - From a machine loaded with license key
            if(!string.IsNullOrEmpty(CreditVerificationObj.GetLicenceKey()) || !string.IsNullOrEmpty(CreditVerificationObj.GetOfflineLicenceKey())) {
                // Reached when either the online or the offline licence key is non-empty; only
                // when both are empty does control fall to the demo branch.
                VerifyOnlineLicenseDetails();
            }
            else {
                // SetDemoVisible is called only when the verification page is not already visible.
                if(!CreditVerificationObj.IsVisible) {
                    CreditVerificationObj.SetDemoVisible();
                }
            }
        }

        /// <summary>
        /// Each line builds a fresh delegate, and RemoveApplicationEventListeners can still detach
        /// it because delegates compare equal by target and method.
        /// </summary>
        private void SetUpApplicationEventListeners()
        {
            // To Get Background for Image
            videoLoaderObj.SigBgImageCompleted      += new EventHandler(SetBGCompleteSlot);
            videoLoaderObj.SigFrameCountCompleted   += new EventHandler(FrameCountCompleteSlot);

            // For Video click
            VideoClipGuiObj.SigGetVideoFrame        += new VideoClipGUI.GetFrameEvent(CropVideoSlot);
            // A left click on the clip panel starts the import slot, in addition to the frame
            // event above.
            VideoClipGuiObj.VideoPanel.MouseLeftButtonDown+= new MouseButtonEventHandler(ImportVideoSlot);

            // When the track Completes
            trackingObj.SigNewTrack                     += new EventHandler(NewTrackSlot);
            trackingObj.SigSaveTrack                    += new EventHandler(SaveTrackSlot);
            trackingObj.SigShowTrack                    += new EventHandler(ShowTrackSlot);
            trackingObj.SigUndoTrack                    += new EventHandler(UndoTrackSlot);
            trackingObj.SigClearTrack                   += new EventHandler(ClearTrackSlot);
            // Analytics from the tracking window go to the same AnalyticsData method that the
            // constructor calls at start-up.
            trackingObj.SigAnalyticData                 += new Tracking.AnalyticsData(AnalyticsData);

            // Wait window updates
            exportVideoObj.SigExportPercent             += new EventHandler(WaitPercentSlot);

            // Export Video Completion
            exportVideoObj.SigExportComplete            += new EventHandler(ExportCompleteSlot);

            // Preview Window's image update
            previewObj.SigUpdateImage                   += new EventHandler(UpdateImageSlot);
            // The preview window's refresh event reuses the refresh button's click handler, so
            // that handler receives the preview window as sender.
            previewObj.SigRefreshPreview                += new EventHandler(Btn_preview_refresh_Click);
            previewObj.SigAnalyticData                  += new Preview.AnalyticsData(AnalyticsData);

            // Open Track Video
            VideoTracksGuiObj.SigGetVideoFrame          += new VideoTracksGUI.GetFrameEvent(TracksVideoSlot);

            // For Image click to Create track points
            VideoTracksGuiObj.trackPanel.MouseLeftButtonDown+= new MouseButtonEventHandler(TrackPanel_MouseDown);
            VideoTracksGuiObj.trackPanel.MouseMove      += new MouseEventHandler(TrackPanel_MouseMove);
            VideoTracksGuiObj.trackPanel.MouseLeave     += new MouseEventHandler(TrackPanel_MouseLeave);
            // Mouse-up from both the track panel and the track canvas goes to one handler.
            VideoTracksGuiObj.trackPanel.MouseLeftButtonUp   += new MouseButtonEventHandler(TrackPanel_MouseLeftButtonUp);
            VideoTracksGuiObj.trackCanvas.MouseLeftButtonUp   += new MouseButtonEventHandler(TrackPanel_MouseLeftButtonUp);

            VideoTracksGuiObj.previewPanel.MouseMove    += new MouseEventHandler(PreviewPanel_MouseMove);
            VideoTracksGuiObj.previewPanel.MouseLeave   += new MouseEventHandler(PreviewPanel_MouseLeave);
            // MouseDown here fires for any mouse button, unlike the left-button-only events on the
            // track panel.
            VideoTracksGuiObj.previewPanel.MouseDown    += new MouseButtonEventHandler(PreviewPanel_MouseDown);

            // Registration
            CreditVerificationObj.LicenceKeyOfflineObj.SigVerifyOfflineLicense  += new EventHandler(CheckOfflineLicenceKey);
            // The offline and online licence pages each route to their own check method.
            CreditVerificationObj.LicenceKeyObj.SigSaveData                     += new EventHandler(CheckLicenceKey);

            // Credentials Verification / Response
            CreditVerificationObj.SignInObj.SigSignInEvent                      += new SignIn.SignInEvent(CheckCredentialSlot);
            // Sign-in and sign-up share CheckCredentialSlot, so that slot has to handle the events
            // of both pages.
            CreditVerificationObj.SignUpObj.SigSignUpEvent                      += new SignUp.SignUpEvent(CheckCredentialSlot);

            // Export Response
            CommunicationObj.SigExportResponse                                  += new Communication.ResponseEvent(ExportResponseSlot);
            // These slots run when CommunicationObj raises its events, which is separate from the
            // requests that produce them.
            CommunicationObj.SigSignInResponse                                  += new Communication.ResponseEvent(UpdateSigninSlot);
            CommunicationObj.SigCreditResponse                                  += new Communication.ResponseEvent(CreditsResponseSlot);

            // Update Response
            CommunicationObj.SigUpdateResponse                                  += new Communication.ResponseEvent(UpdateResponseSlot);

            // Analytics Response
            AnalyticsCommunicationObj.SigAnalyticResponse                       += new Communication.ResponseEvent(AnalyticsResponseSlot);
        }

        /// <summary>
        /// Reverses SetUpApplicationEventListeners entry by entry; the preview block sits at a
        /// different position here, which is harmless because each removal is independent, and
        /// removing a handler that was never added does nothing.
        /// </summary>
        private void RemoveApplicationEventListeners()
        {
            // To Get Background for Image
            videoLoaderObj.SigBgImageCompleted      -= new EventHandler(SetBGCompleteSlot);
            videoLoaderObj.SigFrameCountCompleted   -= new EventHandler(FrameCountCompleteSlot);

            // For Video click
            VideoClipGuiObj.SigGetVideoFrame        -= new VideoClipGUI.GetFrameEvent(CropVideoSlot);
            VideoClipGuiObj.VideoPanel.MouseLeftButtonDown-= new MouseButtonEventHandler(ImportVideoSlot);

            // When the track Completes
            trackingObj.SigNewTrack                 -= new EventHandler(NewTrackSlot);
            trackingObj.SigSaveTrack                -= new EventHandler(SaveTrackSlot);
            trackingObj.SigShowTrack                -= new EventHandler(ShowTrackSlot);
            trackingObj.SigUndoTrack                -= new EventHandler(UndoTrackSlot);
            trackingObj.SigClearTrack               -= new EventHandler(ClearTrackSlot);
            trackingObj.SigAnalyticData             -= new Tracking.AnalyticsData(AnalyticsData);

            // Wait window updates
            exportVideoObj.SigExportPercent         -= new EventHandler(WaitPercentSlot);

            // Export Video Completion
            exportVideoObj.SigExportComplete        -= new EventHandler(ExportCompleteSlot);

            // Open Track Video
            VideoTracksGuiObj.SigGetVideoFrame      -= new VideoTracksGUI.GetFrameEvent(TracksVideoSlot);

            // For Image click to Create track points
            VideoTracksGuiObj.trackPanel.MouseLeftButtonDown-= new MouseButtonEventHandler(TrackPanel_MouseDown);
            VideoTracksGuiObj.trackPanel.MouseMove  -= new MouseEventHandler(TrackPanel_MouseMove);
            VideoTracksGuiObj.trackPanel.MouseLeave -= new MouseEventHandler(TrackPanel_MouseLeave);
            VideoTracksGuiObj.trackPanel.MouseLeftButtonUp   -= new MouseButtonEventHandler(TrackPanel_MouseLeftButtonUp);
            VideoTracksGuiObj.trackCanvas.MouseLeftButtonUp   -= new MouseButtonEventHandler(TrackPanel_MouseLeftButtonUp);

            VideoTracksGuiObj.previewPanel.MouseMove-= new MouseEventHandler(PreviewPanel_MouseMove);
            VideoTracksGuiObj.previewPanel.MouseLeave-= new MouseEventHandler(PreviewPanel_MouseLeave);
            VideoTracksGuiObj.previewPanel.MouseDown-= new MouseButtonEventHandler(PreviewPanel_MouseDown);

            // Preview Window's image update
            previewObj.SigUpdateImage               -= new EventHandler(UpdateImageSlot);
            previewObj.SigRefreshPreview            -= new EventHandler(Btn_preview_refresh_Click);
            previewObj.SigAnalyticData              -= new Preview.AnalyticsData(AnalyticsData);

            // Registration
            CreditVerificationObj.LicenceKeyOfflineObj.SigVerifyOfflineLicense  -= new EventHandler(CheckOfflineLicenceKey);
            CreditVerificationObj.LicenceKeyObj.SigSaveData                     -= new EventHandler(CheckLicenceKey);

            // Credentials Verification / Response
            CreditVerificationObj.SignInObj.SigSignInEvent                      -= new SignIn.SignInEvent(CheckCredentialSlot);
            CreditVerificationObj.SignUpObj.SigSignUpEvent                      -= new SignUp.SignUpEvent(CheckCredentialSlot);

            // Export Response
            CommunicationObj.SigExportResponse                                  -= new Communication.ResponseEvent(ExportResponseSlot);
            CommunicationObj.SigSignInResponse                                  -= new Communication.ResponseEvent(UpdateSigninSlot);
            CommunicationObj.SigCreditResponse                                  -= new Communication.ResponseEvent(CreditsResponseSlot);

            // Update Response
            CommunicationObj.SigUpdateResponse                                  -= new Communication.ResponseEvent(UpdateResponseSlot);

            // Analytics Response
            AnalyticsCommunicationObj.SigAnalyticResponse                       -= new Communication.ResponseEvent(AnalyticsResponseSlot);
        }
    }
}
