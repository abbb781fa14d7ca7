// The app's scene, as its scene file would hold it: the objects, their components, the fields the scripts read and
// the persistent listeners the scripts name with SetPersistentListenerState. It only builds and links; the scripts
// do the rest. Art is blank. Views and dialogs start hidden: UIController opens them.
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using Mode = ThreeDView.ShowModeType;

/// <summary>
/// Program passes Build to SceneManager.LoadScene and then calls Woken. Everything else here is a
/// static helper that creates GameObjects and fills the public fields and persistent listeners the
/// scripts read.
/// </summary>
static class Scene
{
    // blank art shared by several objects, as one sprite asset would be
    static readonly Sprite SingleLeft = Art("single_left"), SingleRight = Art("single_right"), SingleBoth = Art("single_both");
    /// <summary>
    /// The camera-direction toggle's art: its on state uses the down-named sprite and its off state
    /// the up-named one. Every ViewToggles call hands out these same two instances.
    /// </summary>
    static readonly Sprite CamDirOn = Art("cam_dir_down"), CamDirOff = Art("cam_dir_up");

    // Roots in the order they wake: the services first, then the 3D view, then UIController with the views it links.
    public static void Build()
    {
        // PiMessage is created first, so it is the first root to wake.
        new GameObject("PiMessage", typeof(PiMessage));
        // off until the connect view first opens and turns it on (starting the net client)
        new GameObject("UNService", typeof(UNService)).GetComponent<UNService>().enabled = false;
        new GameObject("UNTool", typeof(UNTool));
        new GameObject("UNDLTool", typeof(UNDLTool));
        new GameObject("ThumbDownloader", typeof(ThumbDownloader));
        new GameObject("TestSpatia", typeof(TestSpatia));
        // Kept only to hand to UIController as mGetExif.
        GetExif exif = new GameObject("GetExif", typeof(GetExif)).GetComponent<GetExif>();
        // Built before UIController so its handlers exist when MainView and ShowPhotosView bind
        // their gravity and camera-direction toggles to it, and so UIController can link it as
        // mThreeDView.
        ThreeDView three = BuildThreeDView();

        // Make with a null parent gives a root with a RectTransform, then a CanvasScaler and
        // UIController on the same object. Every view and dialog below hangs under it.
        GameObject root = Make(null, "UIController", typeof(CanvasScaler), typeof(UIController));
        UIController ui = root.GetComponent<UIController>();
        Transform t = root.transform;
        ui.mCanvasScaler = root.GetComponent<CanvasScaler>();
        // A portrait reference of 800 wide by 1280 high, which the CanvasScaler scales the UI
        // against.
        ui.mCanvasScaler.referenceResolution = new Vector2(800, 1280);
        ui.mGetExif = exif;
        ui.mThreeDView = three;
        ui.mWifiConnectView = BuildWifiConnectView(t);
        ui.mWifiSelectView = BuildWifiSelectView(t);
        ui.mWiFiSettingView = BuildWiFiSettingView(t);
        // MainView takes the 3D view so its preview panels can wire their view toggles to
        // ThreeDView's handlers.
        ui.mMainView = BuildMainView(t, three);
        // InfoView gets no children here; it is only created and hidden.
        ui.mInfoView = Hide(Add<InfoView>(t, "InfoView"));
        ui.mShowPhotosView = BuildShowPhotosView(t, three);
        // This is the same ShareDialog object BuildShowPhotosView made under UIController. Woken
        // later hides it and moves it under the viewer.
        ui.mShareDialog = ui.mShowPhotosView.mShareDialog;
        ui.mEditorDialog = BuildEditorDialog(t);
        // Unlike the other views and dialogs, the mid dialog is not hidden here; Woken hides it
        // after the scene has woken.
        ui.mMidDialog = BuildMidDialog(t);
        // the toast's top and bottom panels (its animations TosatTop and TosatButtom show one of them)
        Toast toast = Add<Toast>(t, "Toast", typeof(Animation));
        // Index 0 is the top panel's Text and index 1 the bottom panel's, each a child named
        // "Text" of its panel.
        toast.mTitle = new[] { Label(Make(toast.transform, "TosatTop").transform, "Text"), Label(Make(toast.transform, "TosatButtom").transform, "Text") };

        // A second root beside UIController: longPicture with one empty PicturePanel child. Both
        // get RectTransforms because Make adds one.
        Make(Make(null, "longPicture", typeof(longPicture)).transform, "PicturePanel");
    }

    // ThreeDView: one child per show mode in enum order from SMT_ONED (FbButtom in SMT_MAX's place, so that the child of
    // a mode is the mode's value less one), then the main camera (which also plays the capture sound, so it lives
    // through mode changes) and the VR camera object.
    static ThreeDView BuildThreeDView()
    {
        // ThreeDView and PanoHPlugin share one object, so GetComponent on it finds the plugin that
        // is linked just below.
        GameObject go = new GameObject("ThreeDView", typeof(ThreeDView), typeof(PanoHPlugin));
        ThreeDView v = go.GetComponent<ThreeDView>();
        v.mPanoHPlugin = go.GetComponent<PanoHPlugin>();
        Transform t = go.transform;
        // flat pictures: orthographic, dragged, zoomed from the whole picture (the camera fits it) down to size 10;
        // round ones: perspective, turned within their tilt limits, zoomed between the field of view they open with and their other limit
        Flat(t, Mode.SMT_ONED, 2f);
        Flat(t, Mode.SMT_TWOD, 1f);
        // Traced through Round: SMT_SPHERE_OUT gets mMinScaleSize 100, mMaxScaleSize 150, and a
        // tilt range of mMinY -45 to mMaxY 45.
        Round(t, Mode.SMT_SPHERE_OUT, 100, 150, 45);
        // Here the opening value 75 is larger than the other limit 30, so mMinScaleSize holds 75
        // and mMaxScaleSize holds 30.
        Round(t, Mode.SMT_SPHERE_IN, 75, 30, 90);
        Round(t, Mode.SMT_CYLINDER_OUT, 60, 30, 15);
        Flat(t, Mode.SMT_NORMAL, 2f);
        Flat(t, Mode.SMT_SINGLE_Left, 1f);
        Flat(t, Mode.SMT_SINGLE_Right, 1f);
        // A tilt of 0 sets both mMinY and mMaxY to 0, so the mode has no vertical range.
        ShowMode vr = Round(t, Mode.SMT_VR, 60, 60, 0);
        vr.mCanRotate = vr.mCanScale = false; // the head turns it
        Flat(t, Mode.SMT_ONE_EYE_PANO, 2f);
        // A bare object with no ShowMode and no RectTransform. It is the only mode-slot child
        // without a ShowMode.
        Place(new GameObject("FbButtom"), t);
        // Fisheye, like VR, is built with tilt 0, so its vertical range is locked at 0.
        Round(t, Mode.SMT_FISHEYE, 60, 30, 0);
        // Placed after all twelve mode children, so the mode children keep the indices the enum
        // order needs.
        GameObject camera = Place(new GameObject("Main Camera", typeof(Camera), typeof(AudioSource)), t);
        // This tag is what Unity's Camera.main looks up.
        camera.tag = "MainCamera";
        v.mNormalCamera = camera.GetComponent<Camera>();
        v.audioSourceCapture = camera.GetComponent<AudioSource>();
        // Created hidden and without a RectTransform. ThreeDView gets only the object, with no
        // camera component added here.
        v.mVRCameraObj = Hide(Place(new GameObject("VRCamera"), t));
        return v;
    }

    /// <summary>
    /// Every flat mode gets the same drag and zoom settings: size from 10 to 50 and speed 0.1. Only
    /// the aspect ratio varies. Rotation and the tilt range keep their defaults.
    /// </summary>
    static ShowMode Flat(Transform parent, Mode mode, float aspect)
    {
        ShowMode m = Place(new GameObject(mode.ToString(), typeof(ShowMode)), parent).GetComponent<ShowMode>();
        m.mAspectRatio = aspect;
        m.mIsOrthographic = m.mCanDrag = m.mCanScale = true;
        m.mMinScaleSize = 10;
        m.mMaxScaleSize = 50;
        m.mSpeed = 0.1f;
        return m;
    }

    /// <summary>
    /// The zoom bounds come straight from the parameters, and the tilt gives a range symmetric
    /// about zero: tilt 45 gives -45 to 45. Round leaves mIsOrthographic and mCanDrag at their
    /// defaults and uses speed 0.2, twice the flat modes' speed.
    /// </summary>
    static ShowMode Round(Transform parent, Mode mode, float fieldOfView, float otherLimit, float tilt)
    {
        ShowMode m = Place(new GameObject(mode.ToString(), typeof(ShowMode)), parent).GetComponent<ShowMode>();
        m.mMinScaleSize = fieldOfView;
        m.mMaxScaleSize = otherLimit;
        m.mCanRotate = m.mCanScale = true;
        m.mSpeed = 0.2f;
        m.mMinY = -tilt;
        m.mMaxY = tilt;
        return m;
    }

    /// <summary>
    /// The connecting panel starts shown, with its text and cancel button inside it. The error
    /// panel starts hidden and holds the title and help texts. The offline text sits directly under
    /// the view.
    /// </summary>
    static WifiConnectView BuildWifiConnectView(Transform parent)
    {
        WifiConnectView v = Hide(Add<WifiConnectView>(parent, "WifiConnectView"));
        Transform t = v.transform;
        v.mConnectingObj = Make(t, "Connecting");
        v.mConnectingText = Label(v.mConnectingObj.transform, "ConnectingText");
        v.mCancelButtonObj = Make(v.mConnectingObj.transform, "CancelButton");
        v.mConnectErrorObj = Hide(Make(t, "ConnectError"));
        v.mTitleText = Label(v.mConnectErrorObj.transform, "Title");
        v.mHelpText = Label(v.mConnectErrorObj.transform, "Help");
        v.mOfflineText = Label(t, "OfflineText");
        return v;
    }

    static WifiSelectView BuildWifiSelectView(Transform parent)
    {
        WifiSelectView v = Hide(Add<WifiSelectView>(parent, "WifiSelectView"));
        Transform t = v.transform;
        // The strength sprites are indexed from weakest to strongest: 0 is weak, 1 fair, 2 strong.
        v.mStrengthSprite = new[] { Art("wifi_weak"), Art("wifi_fair"), Art("wifi_strong") };
        v.mBackText = Label(t, "BackText");
        v.mTitleText = Label(t, "Title");
        // List returns the mover's Items transform, so the eight rows built below are the ones the
        // FileItemMover recycles.
        Transform items = List(t);
        for (int i = 0; i < 8; i++)
        {
            WifiItem item = Add<WifiItem>(items, "WifiItem" + i);
            Transform r = item.transform;
            item.mTitle = Label(r, "Title");
            item.mDescText = Label(r, "Desc");
            item.mLockImageObj = Make(r, "Lock");
            item.mStrengthImage = Add<Image>(r, "Strength");
        }
        // The password dialog is nested inside the select view and starts hidden. Its input's
        // placeholder is a Text child of the input.
        PasswordDialog d = v.mPasswordDialog = Hide(Add<PasswordDialog>(t, "PasswordDialog"));
        d.mTitle = Label(d.transform, "Title");
        d.mPasswordInput = TextInput(d.transform, "PasswordInput");
        d.mPasswordInput.placeholder = Label(d.mPasswordInput.transform, "Placeholder");
        d.mCancel = Label(d.transform, "CancelText");
        d.mConnect = Label(d.transform, "ConnectText");
        return v;
    }

    /// <summary>
    /// Each of the four inputs is surrounded by its own label and tip text. All are direct children
    /// of the view, in on-screen order.
    /// </summary>
    static WiFiSettingView BuildWiFiSettingView(Transform parent)
    {
        WiFiSettingView v = Hide(Add<WiFiSettingView>(parent, "WiFiSettingView"));
        Transform t = v.transform;
        v.mSettingText = Label(t, "mSettingText");
        v.mTitleText = Label(t, "mTitleText");
        v.wifi_dev = TextInput(t, "wifi_dev");
        v.mOldPasswordText = Label(t, "mOldPasswordText");
        v.wifi_old = TextInput(t, "wifi_old");
        v.mOldPasswordTipText = Label(t, "mOldPasswordTipText");
        v.mNewPasswordText = Label(t, "mNewPasswordText");
        v.wifi_new = TextInput(t, "wifi_new");
        v.mNewPasswordTipText = Label(t, "mNewPasswordTipText");
        v.mConfirmPasswordText = Label(t, "mConfirmPasswordText");
        v.wifi_confirm = TextInput(t, "wifi_confirm");
        v.mConfirmPasswordTipText = Label(t, "mConfirmPasswordTipText");
        v.mConfirmText = Label(t, "mConfirmText");
        return v;
    }

    static MainView BuildMainView(Transform parent, ThreeDView three)
    {
        MainView v = Hide(Add<MainView>(parent, "MainView"));
        Transform t = v.transform;
        v.mPreviewView = BuildPreviewView(t, three);
        v.mGalleryView = BuildGalleryView(t);
        v.mSettingView = Hide(Add<SettingView>(t, "SettingView"));
        // The SwitchBar holds the three tab toggles. MainView links the toggles themselves, and
        // SwitchBar links the Text under each. mSwitchBar stores the bar's GameObject, not its
        // component.
        SwitchBar bar = Add<SwitchBar>(t, "SwitchBar");
        v.mSwitchBar = bar.gameObject;
        v.mPreviewToggle = Control<Toggle>(bar.transform, "PreviewToggle");
        bar.mPreviewText = Label(v.mPreviewToggle.transform, "Text");
        v.mGalleryToggle = Control<Toggle>(bar.transform, "GalleryToggle");
        bar.mGalleryText = Label(v.mGalleryToggle.transform, "Text");
        v.mSettingToggle = Control<Toggle>(bar.transform, "SettingToggle");
        bar.mSettingText = Label(v.mSettingToggle.transform, "Text");
        return v;
    }

    // PreviewView: the portrait and landscape layouts, each with a root for the preview and one for the mode state
    // panel (the Opt*Fragments and the switch points) that PreviewView moves between them as the phone turns.
    static PreviewView BuildPreviewView(Transform parent, ThreeDView three)
    {
        PreviewView v = Hide(Add<PreviewView>(parent, "PreviewView"));
        v.mPortraitObj = Make(v.transform, "Portrait");
        // The portrait layout starts active and the landscape one hidden.
        v.mLandscapeObj = Hide(Make(v.transform, "Landscape"));
        Transform por = v.mPortraitObj.transform, lan = v.mLandscapeObj.transform;

        Transform porPreviewRoot = Make(por, "PreviewRoot").transform;
        v.mPreviewTrans = Make(porPreviewRoot, "Preview").transform;
        v.mWaitingObj = Make(v.mPreviewTrans, "Waiting");
        // The photo countdown and the recording counter start hidden. The recording counter's Text
        // is a child of its background object.
        v.tv_counter = Hide(Label(v.mPreviewTrans, "Counter"));
        v.video_record_counter_tips_bg = Hide(Make(v.mPreviewTrans, "RecordCounter"));
        v.tv_video_counter = Label(v.video_record_counter_tips_bg.transform, "Text");
        v.video_por_middle_tips = Label(por, "MiddleTips");
        PortraitPanel portrait = Add<PortraitPanel>(por, "PortraitPanel");
        portrait.mTitleText = Label(portrait.transform, "Title");
        portrait.mToggleGroup = ModeToggles(portrait.transform, out portrait.uiToggleSingle);
        ViewToggles(portrait.transform, three, out portrait.mGravityToggle, out portrait.mCamDevDirToggle);
        // Each button array pairs layouts: index 0 is filled here with the portrait button, and
        // index 1 with the landscape button built under the landscape ButtonPanel.
        Button[] record = { ModeButton(por, "RecordButton"), null }, capture = { ModeButton(por, "CaptureButton"), null },
            slow = { ModeButton(por, "SlowGraphyButton"), null };
        Transform porStateRoot = Make(por, "StatePanelRoot").transform;

        // The mode state panel is built once, under the portrait state root. Its CanvasGroup is
        // what PreviewView holds.
        CanvasGroup state = v.mModeStatePanelCanvasGroup = Add<CanvasGroup>(porStateRoot, "ModeStatePanel");
        v.mSwitchPoint = Make(state.transform, "SwitchPoint");
        // The three switch-point toggles are not stored in any field; they exist only as children
        // of SwitchPoint.
        for (int i = 0; i < 3; i++) Control<Toggle>(v.mSwitchPoint.transform, "Point" + i);
        // The out parameters hand the fragments' mode labels straight to PreviewView as
        // mRecordModeText and mCaptureModeText.
        v.por_one = BuildRecordFragment(state.transform, out v.mRecordModeText);
        v.por_two = BuildCaptureFragment(state.transform, out v.mCaptureModeText);
        // The slow-motion fragment is created with no children and no links.
        v.por_three = Add<OptSlowRecordFragment>(state.transform, "OptSlowRecordFragment");

        // The landscape preview root starts empty.
        Transform lanPreviewRoot = Make(lan, "PreviewRoot").transform;
        LandscapePanel p = v.mLandscapePanel = Add<LandscapePanel>(lan, "LandscapePanel", typeof(Animation));
        p.mButtonPanelObj = Make(p.transform, "ButtonPanel");
        Transform buttons = p.mButtonPanelObj.transform;
        record[1] = ModeButton(buttons, "RecordButton");
        capture[1] = ModeButton(buttons, "CaptureButton");
        slow[1] = ModeButton(buttons, "SlowGraphyButton");
        p.mToggleGroup = ModeToggles(buttons, out p.uiToggleSingle);
        ViewToggles(buttons, three, out p.mGravityToggle, out p.mCamDevDirToggle);
        p.mStatePanelObj = Make(p.transform, "StatePanel");
        // Three page toggles, named in the same record, capture and slow order as the portrait
        // fragments. Their Text children are not stored anywhere.
        p.mSwitchToggles = new Toggle[3];
        string[] pages = { "RecordToggle", "CaptureToggle", "SlowGraphyToggle" };
        for (int i = 0; i < 3; i++)
        {
            p.mSwitchToggles[i] = Control<Toggle>(p.mStatePanelObj.transform, pages[i]);
            Label(p.mSwitchToggles[i].transform, "Text");
        }
        Transform lanStateRoot = Make(p.mStatePanelObj.transform, "StatePanelRoot").transform;
        p.mBackButtonObj = Make(p.transform, "BackButton");
        Label(p.mBackButtonObj.transform, "Text");

        // Index 0 of both arrays is portrait and index 1 is landscape, matching the button arrays.
        v.mPreviewRootTrans = new[] { porPreviewRoot, lanPreviewRoot };
        v.mModeStatePanelRoot = new[] { porStateRoot, lanStateRoot };
        v.btnPorRecord = record;
        v.btnPorCapture = capture;
        v.btnPorSlowGraphy = slow;
        return v;
    }

    static OptRecordFragment BuildRecordFragment(Transform parent, out Text[] labels)
    {
        OptRecordFragment f = Add<OptRecordFragment>(parent, "OptRecordFragment");
        Transform t = f.transform;
        // The ToggleGroup sits on the fragment's own object, so only its three mode toggles share
        // it.
        ToggleGroup modes = f.gameObject.AddComponent<ToggleGroup>();
        f.mToggleNormal = Choice(t, "Normal", modes, f.OnClickToggleNormal);
        f.mToggleLoop = Choice(t, "Loop", modes, f.OnClickToggleLoop);
        f.mToggleSlow = Choice(t, "Slow", modes, f.OnClickToggleSlow);
        // The labels come out in the order Normal, Loop, Slow.
        labels = new[] { Label(f.mToggleNormal.transform, "Text"), Label(f.mToggleLoop.transform, "Text"), Label(f.mToggleSlow.transform, "Text") };
        // A maximum of 6 turns whole numbers on, so the slider moves in integer steps.
        f.mSliderRecode = NewSlider(t, 6);
        // Every value change calls OnStopTrackingTouch, not only the end of a drag.
        f.mSliderRecode.onValueChanged.AddPersistentListener(f.OnStopTrackingTouch);
        f.mImageSliderBack = Add<Image>(f.mSliderRecode.transform, "Back");
        // Each picture has a portrait sprite and a _lan landscape sprite.
        f.drawable_duration = Art("duration");
        f.drawable_duration_lan = Art("duration_lan");
        f.drawable_delay_tm = Art("delay_tm");
        f.drawable_delay_tm_lan = Art("delay_tm_lan");
        return f;
    }

    static OptCaptureFragment BuildCaptureFragment(Transform parent, out Text[] labels)
    {
        OptCaptureFragment f = Add<OptCaptureFragment>(parent, "OptCaptureFragment");
        Transform t = f.transform;
        ToggleGroup modes = f.gameObject.AddComponent<ToggleGroup>();
        f.mToggleNormal = Choice(t, "Normal", modes, f.OnClickToggleNormal);
        f.mToggleTiming = Choice(t, "Timing", modes, f.OnClickToggleTiming);
        f.mToggleLapse = Choice(t, "Lapse", modes, f.OnClickToggleLapse);
        f.mToggleAuto = Choice(t, "Auto", modes, f.OnClickToggleAuto);
        // The labels come out in the order Normal, Timing, Lapse, Auto.
        labels = new[] { Label(f.mToggleNormal.transform, "Text"), Label(f.mToggleTiming.transform, "Text"),
            Label(f.mToggleLapse.transform, "Text"), Label(f.mToggleAuto.transform, "Text") };
        // A maximum of 5, also whole-numbered.
        f.mSlider = NewSlider(t, 5);
        f.mSlider.onValueChanged.AddPersistentListener(f.OnStopTrackingTouch);
        f.mImageSliderBack = Add<Image>(f.mSlider.transform, "Back");
        f.drawable_auto = Art("auto");
        f.drawable_auto_lan = Art("auto_lan");
        f.drawable_timing = Art("timing");
        f.drawable_timing_lan = Art("timing_lan");
        f.drawable_lapse = Art("lapse");
        f.drawable_lapse_lan = Art("lapse_lan");
        return f;
    }

    // A fragment's mode toggle: one of a group, Normal on at start; the fragment hears when the user turns one on.
    // The group lets the last one go off: refreshViews turns Normal off before it turns the camera's mode on.
    static Toggle Choice(Transform parent, string name, ToggleGroup group, Action chosen)
    {
        // Setting this once per toggle leaves the shared group unchanged after the first call.
        group.allowSwitchOff = true;
        Toggle toggle = Control<Toggle>(parent, name);
        // Only the toggle named "Normal" starts on; the others start off.
        toggle.isOn = name == "Normal";
        toggle.group = group;
        // Off events are dropped. When Loop is turned on, only Loop's listener sees true and calls
        // its handler. Normal, switched off by the group, gets false and calls nothing.
        toggle.onValueChanged.AddPersistentListener(on => { if (on) chosen(); });
        return toggle;
    }

    // A panel's show-mode toggles: one per mode it offers (1-7 and VR), the single-eye one alternating left and right.
    static ToggleGroup ModeToggles(Transform parent, out UIToggleSingle single)
    {
        ToggleGroup group = Add<ToggleGroup>(parent, "ShowModes");
        single = null;
        // Mode 8 is skipped, so each group has eight toggles: Mode1 to Mode7 and Mode9.
        foreach (int mode in new[] { 1, 2, 3, 4, 5, 6, 7, 9 })
        {
            Toggle toggle = Control<Toggle>(group.transform, "Mode" + mode);
            toggle.group = group;
            // Only Mode7 gets a UIToggleSingle. Since 7 is always in the list, the out value is
            // never left null.
            if (mode != 7) continue;
            single = toggle.gameObject.AddComponent<UIToggleSingle>();
            single.spriteLeft = SingleLeft;
            single.spriteRight = SingleRight;
            single.spriteBoth = SingleBoth;
        }
        return group;
    }

    // The gravity and camera-upside-down toggles a view hands to ThreeDView, bound to ThreeDView's handlers.
    static void ViewToggles(Transform parent, ThreeDView three, out Toggle gravity, out Toggle camDevDir)
    {
        // This is called for the portrait panel, the landscape panel and the viewer's UI.
        // ThreeDView's two handlers therefore hear from three pairs of toggles.
        gravity = Control<Toggle>(parent, "GravityToggle");
        gravity.onValueChanged.AddPersistentListener(three.OnClickGravityToggle);
        camDevDir = Control<Toggle>(parent, "CamDevDirToggle");
        UIToggleImage image = camDevDir.gameObject.AddComponent<UIToggleImage>();
        image.spriteOn = CamDirOn;
        image.spriteOff = CamDirOff;
        camDevDir.onValueChanged.AddPersistentListener(three.OnClickCamDevDirToggle);
    }

    // a record/capture/slow motion button: its image shows the pressed or the disabled sprite
    static Button ModeButton(Transform parent, string name)
    {
        Button b = Control<Button>(parent, name);
        // Sprite names are derived from the button name, for example RecordButton_off and
        // RecordButton_on. Each call makes new sprites, so the portrait and landscape buttons have
        // separate sprite instances with the same names.
        b.spriteState = new SpriteState { disabledSprite = Art(name + "_off"), pressedSprite = Art(name + "_on") };
        return b;
    }

    static GalleryView BuildGalleryView(Transform parent)
    {
        GalleryView v = Hide(Add<GalleryView>(parent, "GalleryView"));
        Transform t = v.transform;
        // A fresh 1 by 1 texture, named so it can be told apart.
        v.default_icon = new Texture2D(1, 1) { name = "default_icon" };
        v.mPhoneToggle = Control<Toggle>(t, "PhoneToggle");
        v.mLocalToggleText = Label(v.mPhoneToggle.transform, "Text");
        // Only the phone toggle's label is kept, as mLocalToggleText. The DV toggle's label is
        // created but not stored.
        v.mDVToggle = Control<Toggle>(t, "DVToggle");
        Label(v.mDVToggle.transform, "Text");
        // btnTopRight is a Toggle drawn by its own Image.
        v.btnTopRight = Control<Toggle>(t, "TopRightButton");

        FileLocalFragment one = v.one = Hide(Add<FileLocalFragment>(t, "FileLocalFragment"));
        one.mCapacityPanelObj = Make(one.transform, "CapacityPanel");
        // For the local fragment, the capacity text and bar go inside CapacityPanel, while the
        // empty view and the row list go directly under the fragment.
        one.mEmptyText = Files(one, one.mCapacityPanelObj.transform);
        one.mDirBrowserPanelObj = Make(one.transform, "DirBrowserPanel");
        one.mDirPathInput = TextInput(one.transform, "DirPathInput");
        // Every edit of the path text calls OnDirPathInputValueChanged.
        one.mDirPathInput.onValueChanged.AddPersistentListener(one.OnDirPathInputValueChanged);

        FileDevFragment two = v.two = Hide(Add<FileDevFragment>(t, "FileDevFragment"));
        // The device fragment has no capacity panel, so its capacity text and bar sit directly
        // under the fragment.
        two.mEmptyText = Files(two, two.transform);

        FileOptSelectDialog d = v.mFileOptSelectDialog = Hide(Add<FileOptSelectDialog>(t, "FileOptSelectDialog"));
        d.mDeleteText = Label(d.transform, "DeleteText");
        d.mDownLoadButton = Make(d.transform, "DownLoadButton");
        d.mDownloadText = Label(d.mDownLoadButton.transform, "Text");
        d.mShareButton = Make(d.transform, "ShareButton");
        d.mShareText = Label(d.mShareButton.transform, "Text");
        d.mVideoHardwareToggle = Control<Toggle>(d.transform, "VideoHardwareToggle");
        d.mHardwareText = Label(d.mVideoHardwareToggle.transform, "Text");
        return v;
    }

    // A file list: the capacity text and bar, the empty view (its text returned), the rows under a FileItemMover.
    static Text Files(FileFragmentBase f, Transform capacity)
    {
        f.mCapacityText = Label(capacity, "CapacityText");
        // A maximum of 1 leaves whole numbers off, so the bar takes fractional values rather than
        // steps.
        f.local_size_progress = NewSlider(capacity, 1);
        f.cdr_empty_view = Make(f.transform, "EmptyView");
        Text empty = Label(f.cdr_empty_view.transform, "Text");
        Transform items = List(f.transform);
        // Ten rows are built per list; the mover reuses them for however many entries the adapter
        // reports.
        for (int i = 0; i < 10; i++)
        {
            FileItem item = Add<FileItem>(items, "FileItem" + i);
            Transform r = item.transform;
            item.mTitle = Label(r, "Title");
            item.mDesc = Label(r, "Desc");
            item.mImage = Add<RawImage>(r, "Image");
            item.mVideoTag = Make(r, "VideoTag");
            item.mDownloadImage = Make(r, "DownloadImage");
            item.mSelectToggle = Control<Toggle>(r, "SelectToggle");
            item.mDownLoadButton = Make(r, "DownLoadButton");
        }
        return empty;
    }

    // the scrolled content of a list (its FileItemMover) over the rows it recycles; returns where the rows go
    static Transform List(Transform parent)
    {
        FileItemMover mover = Add<FileItemMover>(parent, "FileItemMover");
        // The cast holds because Make always adds a RectTransform. ListAdapter.refreshList reaches
        // this mover with GetComponentInChildren.
        mover.mAdapterTrans = (RectTransform)Make(mover.transform, "Items").transform;
        return mover.mAdapterTrans;
    }

    // ShowPhotosView with both players (the software IjkMediaPlayerCtrl; the hardware AVProMediaPlayerCtrl over AVPro's
    // MediaPlayer), the viewer's controls, the show-mode dropdown with options "0".."12" (its choice goes to OnShowModeChange), VideoView, ImageView, ShareDialog.
    static ShowPhotosView BuildShowPhotosView(Transform parent, ThreeDView three)
    {
        // One hidden object carries AVPro's MediaPlayer, the viewer, both player controls and an
        // Animation, so each can find the others with GetComponent.
        GameObject go = Hide(Make(parent, "ShowPhotosView", typeof(MediaPlayer), typeof(ShowPhotosView),
            typeof(IjkMediaPlayerCtrl), typeof(AVProMediaPlayerCtrl), typeof(Animation)));
        ShowPhotosView v = go.GetComponent<ShowPhotosView>();
        Transform t = go.transform;
        // The info HUD starts hidden, and only its Text is handed to the software player control.
        go.GetComponent<IjkMediaPlayerCtrl>().mInfoHUDText = Label(Hide(Make(t, "InfoHUD")).transform, "Text");
        v.mUIObj = Make(t, "UI");
        Transform ui = v.mUIObj.transform;
        v.mTitle = Label(ui, "Title");
        v.mIndexText = Label(ui, "Index");
        Dropdown dropdown = v.mShowModeDropdown = Control<Dropdown>(ui, "ShowModeDropdown");
        dropdown.captionImage = Add<Image>(dropdown.transform, "Caption");
        dropdown.onValueChanged.AddPersistentListener(v.OnShowModeChange);
        // This makes thirteen options. Option 7 reuses the shared both-eyes sprite, while every
        // other option gets its own mode-numbered art.
        for (int i = 0; i <= 12; i++)
        {
            // The option text is the index itself, "0" through "12".
            dropdown.options.Add(new Dropdown.OptionData(i.ToString(), i == 7 ? SingleBoth : Art("mode" + i)));
            // the option list's items, named as Unity names them
            Control<Toggle>(dropdown.transform, "Item " + i + ": " + i).gameObject.AddComponent<UIToggleChangeMode>();
        }
        ViewToggles(ui, three, out v.mGravityToggle, out v.mCamDevDirToggle);
        v.mSaveButtonImage = Add<Image>(ui, "SaveButton");
        // The save button's Image and mSaveTexButtonObj share one GameObject.
        v.mSaveTexButtonObj = v.mSaveButtonImage.gameObject;
        v.mVideoToGalleryButtonObj = Make(ui, "VideoToGalleryButton");
        v.mUploadMedia = Make(ui, "UploadMedia");
        v.mShareSptire = Art("share");
        v.spriteLeft = SingleLeft;
        v.spriteRight = SingleRight;
        v.spriteBoth = SingleBoth;

        VideoView video = v.mVideoView = Hide(Add<VideoView>(t, "VideoView"));
        Transform group = (video.mProgressGroup = Make(video.transform, "ProgressGroup")).transform;
        // Both progress bars have a maximum of 1, so they move continuously. Only the play
        // progress bar calls onProgressChanged; the buffer bar has no listener.
        video.mProgress = NewSlider(group, 1, "Progress");
        video.mProgress.onValueChanged.AddPersistentListener(video.onProgressChanged);
        video.mBufferProgress = NewSlider(group, 1, "BufferProgress");
        video.mCurrentTime = Label(group, "CurrentTime");
        video.mEndTime = Label(group, "EndTime");
        video.mPauseButton = Control<Button>(group, "PauseButton");
        video.mBigPlayButton = Control<Button>(video.transform, "BigPlayButton");
        video.mWaitingObj = Make(video.transform, "Waiting");
        // Built with Add rather than Control, so this button carries a Text instead of an Image,
        // and no image is assigned to it.
        video.mVideoHardwareInfoBuffon = Add<Button>(video.transform, "VideoHardwareInfoButton", typeof(Text));
        video.mPlaySprite = Art("play");
        video.mPauseSprite = Art("pause");

        ImageView image = v.mImageView = Hide(Add<ImageView>(t, "ImageView"));
        image.mWaitingObj = Make(image.transform, "Waiting");
        image.mWaitingText = Label(image.mWaitingObj.transform, "Text");

        // woken with the scene under UIController, then hidden in the viewer (Woken)
        ShareDialog d = v.mShareDialog = Add<ShareDialog>(parent, "ShareDialog");
        Transform dt = d.transform;
        d.mTitleObj = Make(dt, "Title");
        Label(d.mTitleObj.transform, "Text");
        d.mButtonDownToPhone = LabelledButton(dt, "DownToPhoneButton");
        d.mButtonDownToGallery = LabelledButton(dt, "DownToGalleryButton");
        d.mButtonCancel = LabelledButton(dt, "CancelButton");
        // The seven share-platform objects sit under one CanvasGroup, held as mPlatformsRootObj.
        d.mPlatformsRootObj = Add<CanvasGroup>(dt, "Platforms");
        Transform p = d.mPlatformsRootObj.transform;
        d.mWeiXin = Make(p, "WeiXin");
        d.mWeiXinCircle = Make(p, "WeiXinCircle");
        d.mQQ = Make(p, "QQ");
        d.mInstagram = Make(p, "Instagram");
        d.mFacebook = Make(p, "Facebook");
        d.mEmail = Make(p, "Email");
        d.mYoutube = Make(p, "Youtube");
        return v;
    }

    static EditorDialog BuildEditorDialog(Transform parent)
    {
        EditorDialog d = Hide(Add<EditorDialog>(parent, "EditorDialog"));
        d.tap_top_tips = Label(d.transform, "tap_top_tips");
        d.tap_bottom_tips = Label(d.transform, "tap_bottom_tips");
        d.tap_bottom_choose = Label(d.transform, "tap_bottom_choose");
        d.mCancelText = Label(d.transform, "CancelText");
        d.mConfirmText = Label(d.transform, "ConfirmText");
        return d;
    }

    static MidConfirmLoadingDialog BuildMidDialog(Transform parent)
    {
        // Left active here, unlike the EditorDialog, so that it wakes with the scene.
        MidConfirmLoadingDialog d = Add<MidConfirmLoadingDialog>(parent, "MidConfirmLoadingDialog");
        d.mTitle = Label(d.transform, "Title");
        d.mButton = LabelledButton(d.transform, "OKButton");
        d.mButtonCancel = LabelledButton(d.transform, "CancelButton");
        d.mAniImage = Make(d.transform, "AniImage");
        return d;
    }

    // After the scene has woken: the two dialogs woke shown, their buttons in place for Awake to label (Show hides
    // them before a first wake); now they start hidden, the share dialog in the viewer.
    public static void Woken()
    {
        // This runs after LoadScene has returned, so UIController is awake and GetInstance can
        // find it.
        UIController ui = UIController.GetInstance();
        ui.mMidDialog.gameObject.SetActive(false);
        ui.mShareDialog.gameObject.SetActive(false);
        // Passing false keeps the dialog's local position and scale when it moves under the
        // viewer.
        ui.mShareDialog.transform.SetParent(ui.mShowPhotosView.transform, false);
    }

    // ---- building blocks ----

    // A UI object (with a RectTransform) under `parent`, or a root when parent is null.
    static GameObject Make(Transform parent, string name, params Type[] components)
    {
        // RectTransform is always the first component added, followed by any others in the order
        // given.
        return Place(new GameObject(name, [typeof(RectTransform), .. components]), parent);
    }

    static GameObject Place(GameObject go, Transform parent)
    {
        // With a null parent, the object stays a root. Passing false for world-position-stays
        // keeps its local values under the new parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(Transform parent, string name, params Type[] more) where T : Component
    {
        // T is added right after the RectTransform, with any extra types after it. GetComponent
        // then returns the T just added.
        return Make(parent, name, [typeof(T), .. more]).GetComponent<T>();
    }

    static T Hide<T>(T o) where T : Component
    {
        // Both Hide overloads return what they were given, so a build call can hide an object and
        // still assign it in one expression.
        o.gameObject.SetActive(false);
        return o;
    }

    static GameObject Hide(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static Text Label(Transform parent, string name)
    {
        // Each label is a Text on its own UI object, under the parent and with the given name.
        return Add<Text>(parent, name);
    }

    // a control drawn by an image on its own object
    static T Control<T>(Transform parent, string name) where T : Selectable
    {
        T c = Add<T>(parent, name, typeof(Image));
        // The Image added on the same object becomes the control's image, so the control draws and
        // tints through it.
        c.image = c.GetComponent<Image>();
        return c;
    }

    static Button LabelledButton(Transform parent, string name)
    {
        Button b = Control<Button>(parent, name);
        // The label is a child named "Text"; it is not returned.
        Label(b.transform, "Text");
        return b;
    }

    static Slider NewSlider(Transform parent, float max, string name = "Slider")
    {
        Slider s = Control<Slider>(parent, name);
        // Whole numbers turn on only above 1. For example, 6 gives integer steps, while 1 stays
        // continuous.
        s.wholeNumbers = max > 1;
        s.maxValue = max;
        return s;
    }

    static InputField TextInput(Transform parent, string name)
    {
        InputField f = Control<InputField>(parent, name);
        // The input's text component is a Text child named "Text". A caller that wants a
        // placeholder adds its own.
        f.textComponent = Label(f.transform, "Text");
        return f;
    }

    static Sprite Art(string name)
    {
        // Each call makes a new 1 by 1 texture and a sprite covering its single pixel, pivoted at
        // the centre. Two calls with the same name still give distinct sprites.
        Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }
}
