/*
 * Runs the startup screen of an Android Unity game. It prepares the UI, unpacks resources bundled
 * in the APK to external storage on a first run or after an app upgrade, asks an update server
 * which resource packages are newer, downloads and unpacks them, and then loads the main scene.
 * Start sets up the camera, SDK, localization and fonts, then playLogoCg hands over to
 * OnUpdateFadeInDone, which either extracts or flags a version request. Coroutines, download
 * callbacks and the dialog button pass work on by setting boolean fields such as m_to_request,
 * m_to_download, m_one_file_done and m_error. Update checks and clears those flags each frame in a
 * fixed order. Zip work goes through a native plugin, and the resource version is kept in
 * res_version.txt so a later launch resumes from the last unpacked package.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System;
using System.Net;
using System.Text;
using System.Threading;

using UnityEngine;
using LitJson;

public class GTLogoAndUpdater : MonoBehaviour
{
    #region c 解压部分
    /// <summary>
    /// Every extern below is bound to this native library with the C calling convention, and
    /// parameters marked LPStr are marshalled as ANSI strings.
    /// </summary>
    private const string LIBNAME = "sqlite_unity_plugin";

    /// <summary>
    /// Both extraction coroutines allocate a 2 MiB working buffer here before opening an archive,
    /// and call FreeUnZipBuffer after closing it or when opening fails.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool MallocUnZipBuffer(int size);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern void FreeUnZipBuffer();

    /// <summary>
    /// Returns IntPtr.Zero when the archive can't be opened, and callers check for that before
    /// making any other zip call with the handle.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr OpenZipArchive([MarshalAs(UnmanagedType.LPStr)]string path);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern System.IntPtr CloseZipArchive(System.IntPtr content);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool GotoFirstFileInZipArchive(System.IntPtr content);

    /// <summary>
    /// Returns false once the last entry has been passed, which ends the listing loops in the
    /// extraction coroutines.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool GotoNextFileInZipArchive(System.IntPtr content);


    /// <summary>
    /// Seeks straight to an entry using the index and position that GetCurrentFileInfoInZipArchive
    /// recorded, so the extraction pass doesn't walk the archive a second time.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool GotoFilePosInZipArchive(System.IntPtr content, int ufileNum, int ufilePos);
    /// <summary>
    /// Fills in the entry's name pointer (read with Marshal.PtrToStringAnsi), its size, and its
    /// index and position. Callers add up the sizes to get the total that the progress bar divides
    /// by.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool GetCurrentFileInfoInZipArchive(System.IntPtr content, ref System.IntPtr path, ref ulong size, ref ulong ufileNum, ref ulong ufilePos);

    /// <summary>
    /// Tests the name of the current entry against a prefix; ExtractFilesFromAPK uses it to choose
    /// which APK entries to unpack.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool IsCurrentFileNameStartWith(System.IntPtr content, [MarshalAs(UnmanagedType.LPStr)]string str);

    /// <summary>
    /// Opens the output file for the current entry; the caller then calls UnCompress repeatedly and
    /// closes the entry with EndUnCompress.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool BeginUnCompress(System.IntPtr content, [MarshalAs(UnmanagedType.LPStr)]string path);

    /// <summary>
    /// Callers treat a positive result as the bytes written in this step, 0 as the end of the
    /// entry, and -1 as running out of space.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int UnCompress(System.IntPtr content);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool EndUnCompress(System.IntPtr content);

    /// <summary>
    /// Holds an entry found in the listing pass, so that the extraction pass can seek back to it
    /// and build its output path.
    /// </summary>
    private class ZipFileData
    {
        public int filenum;
        public int filepos;
        public string filename;
    }

    #endregion
    /// <summary>
    /// 数据文件名
    /// </summary>
	public static readonly string s_DbHideName = "UI.PAK";
    public static readonly string s_DbHideName_English = "UI_English.PAK";
    /// <summary>
    /// 活动文件名
    /// </summary>
    public static readonly string s_LuaHideName = "activities.lua.txt";
    /// <summary>
    /// Only a default: Start replaces it with ZSInterface.getGameVersion() before any version
    /// comparison uses it.
    /// </summary>
    public static string program_version = "1.8.0";
    /// <summary>
    /// Read once when the class loads and sent as the channel parameter of the update request.
    /// </summary>
    private static string channel = Language.channel;
    private static string host = string.Empty;
    /// <summary>
    /// Set to true by deleteBigRes whenever local resource packs are removed.
    /// </summary>
    public static bool isFirstDownload = false;
    public static string url_PHPNotice;

    private static string s_GameBackGroundIp = string.Empty;//游戏在后台下载文件的服务器地址
    /// <summary>
    /// Resolved lazily and cached. The first line of zeroip.txt in the external resource folder
    /// takes priority; without that file Hosts.backGroundServer is used. Once a non-empty value is
    /// cached, the file is not read again.
    /// </summary>
    public static string m_back_ground_ip 
    {
        get
        {
            if (string.IsNullOrEmpty(s_GameBackGroundIp))
            {
                string file_root = GTResourceManagerBase.GetExtPath() + "/" + "zeroip.txt";
                if (File.Exists(file_root))
                { 
                    string[] read_txt = File.ReadAllLines(file_root);
                    s_GameBackGroundIp = read_txt[0];
                    return s_GameBackGroundIp;
                }
                else
                {
                    s_GameBackGroundIp = Hosts.backGroundServer;
                    return s_GameBackGroundIp;
                }
            }
            return s_GameBackGroundIp;
        }
    }

    // 表示首次在手机上进行游戏的标志
    public static bool isFirstLogin = false;

    /// <summary>
    /// A coroutine can't return a value or take an out parameter, so the loaders write the bundle
    /// they loaded into this holder; null means the load failed.
    /// </summary>
    public class AssetBundleHolder
    {
        public AssetBundle assetBundle;
    }

    /// <summary>
    /// Gathers a message for each failed version request; nothing in this class clears it.
    /// </summary>
    public static StringBuilder m_errorLogTips = new StringBuilder();

    /// <summary>
    /// Starts out equal to the default program version. Start and ReadResVersion replace it, and
    /// OnOneFileDone moves it forward after each package is unpacked.
    /// </summary>
    public static string m_res_version = program_version;


    /// <summary>
    /// Sends the device id and the value of ZSInterface.getIosIDFA() to the background server as a
    /// GET query; the response is not read.
    /// </summary>
    private System.Collections.IEnumerator sendIDFAToServer()
    {
        string forStr = "http://{0}/master/GM/tmp_process/record_idfa.php?device_id={1}&idfa={2}";
        forStr = string.Format(forStr, Hosts.backGroundServer, GetDeviceID(), ZSInterface.getIosIDFA());
        WWW re = new WWW(forStr);
        yield return re;
    }

    #region device_id

    /// <summary>
    /// Calls the GetDeviceID method of the current Android activity through JNI.
    /// </summary>
    public static string GetDeviceID()
    {
        return GetAndroidActivity().Call<string>("GetDeviceID");
    }
    #endregion

    /// <summary>
    /// Loads the font bundle from the data path under InterAssetBundles/&lt;platform folder&gt;/,
    /// using a fixed file name. On a load error the holder gets null and the error is logged.
    /// </summary>
    private System.Collections.IEnumerator loadFontAssetBundleAsyn(AssetBundleHolder holder)
    {
        string totalAssetbundleMD5 = "5855e3c59f0d6fa50557fdc724846cf5";
        string base_path = GTResourceManagerBase.GetPlatformFolderForAssetBundles(Application.platform);
        string name = "/InterAssetBundles/" + base_path + "/" + totalAssetbundleMD5;
        name = GTResourceManagerBase.GetDataPath() + name;

        WWW www = new WWW(name);
        yield return www;
        if (String.IsNullOrEmpty(www.error))
        {
            holder.assetBundle = www.assetBundle;
        }
        else
        {
            holder.assetBundle = null;
            GTDebug.LogError(www.error);
        }
    }

	///////////////////////////////////////////////////////
    /// android vm4 广告
    /// 
    private void showBanner()
    {
    }

    /// <summary>
    /// android VM4 广告 成功回调
    /// </summary>
    private void onBannerLoaded()
    {
    }

    /// <summary>
    /// android VM4 广告 点击回调
    /// </summary>
    private void onBannerClick()
    {
    }

    // 检测obb是否已经加载
    private bool isOBBLoaded
    {
        // True when Application.dataPath has the .obb extension (compared in lower case), which is
        // the case when the game runs from the expansion file.
        get
        {
            return (Path.GetExtension(Application.dataPath).ToLower() == ".obb");
        }
    }

    /// <summary>
    /// Each yield waits for the step before it, so the update UI is only built after the expansion
    /// file, localization bundle and external path checks are done.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        Resolution res = Screen.currentResolution;
        Vector2 deviceResolution = new Vector2(res.width, Screen.currentResolution.height);
        ScreenResolution.SetDeviceResolution(deviceResolution);
        Camera uicamera = base.transform.GetComponentInChildren<Camera>();
        if (uicamera != null)
        {
            // Sizes the UI camera from getScreenScale, which also records the detected screen mode
            // in a static field.
            uicamera.orthographicSize = getScreenScale();
        }

        ZSInterface.init(GetAndroidActivity());

        ZeroTestinInterface.Init("YOUR_TESTIN_APP_KEY", Application.platform + "_" + Language.channel, ZSInterface.getChannel());
        program_version = ZSInterface.getGameVersion();
        url_PHPNotice = "http://" + Hosts.accountServer + "/master/GM/api/getmessage?uid={0}&laeyid={1}";

        Debug.Log("1 version = " + program_version + " res version = " + m_res_version);
        // On a first run ReadResVersion falls back to m_res_version, so it has to hold the program
        // version before the call below.
        m_res_version = program_version;
        m_res_version = ReadResVersion();
        Debug.Log("2 version = " + program_version + " res version = " + m_res_version);

        // 行为: 游戏开启
        UserActionUploader.uploadAction(UserActionUploader.Action.GameBegin, new string[] { m_res_version });

        // APPflyer初始化
        AppFlyerInterface.init();

        // 保持屏幕常亮
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

		
        if(m_ShowIad)   showBanner();
        

        // Polling interval for the expansion-file download loop below.
        WaitForSeconds wait = new WaitForSeconds(0.5f);

        Debug.LogErrorFormat("dataPath: {0}", Application.dataPath);

        // A non-empty result means the package uses an expansion file; the string is passed to
        // GooglePlayDownloader.InitService.
        string lvl = ZSInterface.Dispatch("GetLVL");
        if (!String.IsNullOrEmpty(lvl))
        {
            Debug.LogError("apk use obb");
            if (!isOBBLoaded)  // 加载OBB
            {
                GooglePlayDownloader.InitService(lvl);
                // init game mObb

                string expPath = GooglePlayDownloader.GetExpansionFilePath();
                if (expPath == null)
                {
                    Debug.LogError("External storage is not available!");
                }

                // delete small size ressource
                deleteBigRes(true);

                String mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
                GooglePlayDownloader.FetchOBB();

                Console.WriteLine("\nOBB DOWNLOAD: Trying to fetch main path\n");
                Console.WriteLine("\nOBB DOWNLOAD: Main path = " + mainPath + "\n");

                // Polls every half second until the downloader reports a main OBB path; the wait
                // has no time limit.
                do
                {
                    yield return wait;
                    mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
                } while (mainPath == null);

                System.Console.WriteLine("The obb ressource download end!!!");
            }
        }
        else
        {
            Debug.LogError("LVL is null");
        }

        AssetBundleHolder Holder = new AssetBundleHolder();
        // The localization bundle has to be loaded before any Localization.Get call below.
        yield return StartCoroutine(loadLocalAssetBundleAsyn(Holder));

        AssetBundle assetBundle = Holder.assetBundle;
        if (assetBundle != null)
        {
            TextAsset localization = assetBundle.LoadAsset("Localization.txt") as TextAsset;
            if (localization != null)
            {
                Localization.LoadCSV(localization, false);
                Localization.language = Language.languageName;
            }

            // Unload(true) also destroys the loaded TextAsset, which causes no problem because
            // LoadCSV has already read it.
            assetBundle.Unload(true);
        }

        // Without an external path nothing can be extracted or downloaded. A native dialog is
        // shown whose listener exits the app, and startup stops here.
        if (string.IsNullOrEmpty(GTResourceManagerBase.GetExtPath()))
        {
            GetAndroidActivity().Call("OpenDialog", string.Empty, "检测不到SD卡，请确保安装与设置正确后重新进入游戏。", new PathErrorDialogClickListener());
            yield break;
        }

        Application.targetFrameRate = 60;

        m_panel_logo = base.transform.Find("Camera/logo").gameObject;
        m_logo_cover = base.transform.Find("Camera/logo/cover").GetComponent<UITexture>();

        m_panel_update = base.transform.Find("Camera/update").gameObject;
        m_update_cover = base.transform.Find("Camera/update/cover").GetComponent<UITexture>();
        m_update_label = base.transform.Find("Camera/update/label_state").GetComponent<UILabel>();
        // Created here. UpdateFileSize returns early while the lock is still null, which covers
        // the frames Update runs before Start reaches this point.
        m_lock = new object();
        m_update_label.text = Localization.Get("LABEL_STATE_CHECK_VERSION");
        m_dialog_label_button = base.transform.Find("Camera/update/dialog/label_button_beauty").GetComponent<UILabel>();
        m_dialog_label_title = base.transform.Find("Camera/update/dialog/label_0").GetComponent<UILabel>();
        m_dialog_label_size = base.transform.Find("Camera/update/dialog/label_1").GetComponent<UILabel>();
        m_dialog_label_netstate = base.transform.Find("Camera/update/dialog/label_2").GetComponent<UILabel>();
        m_dialog_label_one_text = base.transform.Find("Camera/update/dialog/label_3").GetComponent<UILabel>();
        m_dialog = base.transform.Find("Camera/update/dialog").gameObject;
        m_dialog_button = base.transform.Find("Camera/update/dialog/button").GetComponent<UITexture>();
        m_dialog_button.GetComponent<GTUIEventDispatcher>().onPress = OnPressButton;
        m_dialog_button.GetComponent<GTUIEventDispatcher>().onClick = OnClickButton;
        m_progress = base.transform.Find("Camera/update/progress").gameObject;
        m_progress_texture = base.transform.Find("Camera/update/progress/progress").GetComponent<UITexture>();

        #region -- malaysia & africa 进度条

        // For these nations the progress bar artwork follows the saved LanguageSelect value. A
        // value of 0 picks the Chinese bar, 1 (also the default when nothing is saved) picks the
        // English bar, and any other value picks the generic bar. The variants not chosen are
        // hidden.
        if (Language.nation == Language.Nation.Malaysia || Language.nation == Language.Nation.Africa)
        {
            int mark = 1;
            if (PlayerPrefs.HasKey("LanguageSelect"))
                mark = PlayerPrefs.GetInt("LanguageSelect");

            if (mark == 0)
            {
                m_progress_texture = base.transform.Find("Camera/update/progress/malaysia_chinese_progress").GetComponent<UITexture>();
                base.transform.Find("Camera/update/progress/malaysia_chinese_progress").gameObject.SetActive(true);
                base.transform.Find("Camera/update/progress/malaysia_chinese_bg").gameObject.SetActive(true);
                base.transform.Find("Camera/update/progress/malaysia_english_progress").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/malaysia_english_bg").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/progress").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/bg").gameObject.SetActive(false);
            }
            else if (mark == 1)
            {
                m_progress_texture = base.transform.Find("Camera/update/progress/malaysia_english_progress").GetComponent<UITexture>();
                base.transform.Find("Camera/update/progress/malaysia_chinese_progress").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/malaysia_chinese_bg").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/malaysia_english_progress").gameObject.SetActive(true);
                base.transform.Find("Camera/update/progress/malaysia_english_bg").gameObject.SetActive(true);
                base.transform.Find("Camera/update/progress/progress").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/bg").gameObject.SetActive(false);
            }
            else
            {
                m_progress_texture = base.transform.Find("Camera/update/progress/progress").GetComponent<UITexture>();
                base.transform.Find("Camera/update/progress/malaysia_chinese_progress").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/malaysia_chinese_bg").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/malaysia_english_progress").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/malaysia_english_bg").gameObject.SetActive(false);
                base.transform.Find("Camera/update/progress/progress").gameObject.SetActive(true);
                base.transform.Find("Camera/update/progress/bg").gameObject.SetActive(true);
            }
        }
        #endregion
            
        // Has to be read after the bar variant is chosen, because UpdateProgress scales the chosen
        // texture's width from this full width.
        proWidth = m_progress_texture.width;
        m_progress_poly = base.transform.Find("Camera/update/progress/poly").GetComponent<UITexture>();
        m_progress_label = base.transform.Find("Camera/update/progress/label_ver_progress").GetComponent<UILabel>();
        m_label_ver_self = base.transform.Find("Camera/update/progress/label_ver_0").GetComponent<UILabel>();
        m_label_ver_server = base.transform.Find("Camera/update/progress/label_ver_1").GetComponent<UILabel>();
        m_poly_frames = new Texture2D[3];
        m_poly_frames[0] = Resources.Load<Texture2D>("ui/update/poly");
        m_poly_frames[1] = Resources.Load<Texture2D>("ui/update/poly_2");
        m_poly_frames[2] = Resources.Load<Texture2D>("ui/update/poly_3");
        m_poly_frame = 0;
        m_poly_update_time = Time.realtimeSinceStartup;
        m_dialog_label_title.text = Localization.Get("LABEL_0");
        // Sets the network type text for the update dialog, leaving it blank when there is no
        // network. Update repeats this just before showing the dialog.
        switch (GetNetState())
        {
            case NetState.Wifi:
                m_dialog_label_netstate.text = Localization.Get("LABEL_2_WIFI");
                break;
            case NetState.Mobile:
                m_dialog_label_netstate.text = Localization.Get("LABEL_2_MOBILE");
                break;
            case NetState.None:
                m_dialog_label_netstate.text = string.Empty;
                break;
        }
        // A 2×2 opaque black texture becomes the logo cover; LogoFadeOut raises the cover's alpha
        // toward 1 to hide the logo behind it.
        Texture2D black = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        Color c = new Color(0, 0, 0, 1);
        black.SetPixels(new[] { c, c, c, c });
        black.Apply();
        m_logo_cover.mainTexture = black;

        #region -- 加载字体 --

        // Read again because the expansion-file branch above may have called deleteBigRes(true),
        // which removes res_version.txt. In that case this call treats the device as a first run
        // and schedules extraction.
        m_res_version = ReadResVersion();
            // 加载bundle
            AssetBundleHolder ho = new AssetBundleHolder();
            yield return StartCoroutine(loadFontAssetBundleAsyn(ho));

            assetBundle = ho.assetBundle;
            if (assetBundle != null)
            {
                // In the prefab's SharedObjects list, index 0 holds the normal font and index 1
                // the decorative font.
                UnityEngine.Object ob = assetBundle.LoadAsset("shared fonts.prefab");
                GameObject fontHolderObj = ob as GameObject;
                if (fontHolderObj != null)
                {
                    SharedObjects fontHolder = fontHolderObj.GetComponent<SharedObjects>();
                    if (fontHolder != null)
                    {
                        UnityEngine.Object[] objs = fontHolder.objects;
                        if (objs != null && objs.Length > 0)
                        {
                            UnityEngine.Font normalFont = objs[0] as UnityEngine.Font;
                            UnityEngine.Font beautyFont = objs[1] as UnityEngine.Font;

                            // Inactive labels are included (true), so hidden dialog labels get
                            // fonts as well. Labels whose GameObject name contains "beauty" take
                            // the second font.
                            UILabel[] sceneLabels = gameObject.GetComponentsInChildren<UILabel>(true);
							for(int index =0; index != sceneLabels.Length; ++index)
                            {
                                UILabel la = sceneLabels[index];
                                if (la.gameObject.name.Contains ("beauty"))
                                {
                                    la.trueTypeFont = beautyFont;
                                }
                                else {
                                    la.trueTypeFont = normalFont;
                                }
                            }
                        }
                    }
                }

                // Unload(false) releases the bundle but keeps alive the fonts just assigned to
                // labels.
                assetBundle.Unload(false);
            }
        #endregion

        // playLogoCg carries the flow on; Start ends here.
        StartCoroutine(playLogoCg());
        yield break;
    }

    /// <summary>
    /// Uses the same loading scheme as loadFontAssetBundleAsyn with another fixed file name; Start
    /// reads Localization.txt from this bundle.
    /// </summary>
    private System.Collections.IEnumerator loadLocalAssetBundleAsyn(AssetBundleHolder holder)
    {
        string totalAssetbundleMD5 = "3d8d32f52957c85c3365ec4da9c587df";
        string base_path = GTResourceManagerBase.GetPlatformFolderForAssetBundles(Application.platform);
        string name = "/InterAssetBundles/" + base_path + "/" + totalAssetbundleMD5;
        name = GTResourceManagerBase.GetDataPath() + name;

        WWW www = new WWW(name);
        yield return www;
        if (String.IsNullOrEmpty(www.error))
        {
            holder.assetBundle = www.assetBundle;
        }
        else
        {
            holder.assetBundle = null;
            GTDebug.LogError(" holder.assetBundle = null .www.error = " + www.error);
        }
    }

    /// <summary>
    /// Waits two frames, then skips the fade and calls OnUpdateFadeInDone before OnShowUpdate, so
    /// extraction or the version request starts while the update panel appears.
    /// </summary>
    System.Collections.IEnumerator playLogoCg()
    {
        setScreenSolution();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        m_update_cover.gameObject.SetActive(false);
        OnUpdateFadeInDone();
        OnShowUpdate();
    }
    private void UpdateLabel(string text)
    {
        m_update_label.text = text;
    }

    /// <summary>
    /// Packs "major.minor.patch" into one comparable integer as major*1000000 + minor*1000 + patch.
    /// For example, "1.8.0" becomes 1008000 and "2.0.12" becomes 2000012. The ordering holds only
    /// while minor and patch stay below 1000. Parts after the third are ignored; fewer than three
    /// parts, or parts that aren't numbers, throw.
    /// </summary>
    public static int ConvertVersion(string ver)
    {
        string[] ss = ver.Split('.');
        return Convert.ToInt32(ss[0]) * 1000 * 1000 + Convert.ToInt32(ss[1]) * 1000 + Convert.ToInt32(ss[2]);
    }

    public static int GetResVersion()
    {
        return ConvertVersion(m_res_version);
    }

    public static string GetResVersionString()
    {
        return m_res_version;
    }

    public static int GetProgramVersion()
    {
        return ConvertVersion(program_version);
    }

    /// <summary>
    /// Decides which resource version to report and whether APK resources must be unpacked.
    /// Example: a stored "1.7.5" against program "1.8.0" gives 1007005 &lt; 1008000, so the file is
    /// deleted, extraction is flagged and "1.8.0" is returned. A stored "1.8.2" is returned
    /// unchanged.
    /// </summary>
    private string ReadResVersion()
    {
		string ssres=null; //2.0.0.xx
        string path = GTResourceManagerBase.GetExtPath() + "/res_version.txt";

        PlayerPrefs.DeleteKey("res_versiontxt");
        if (PlayerPrefs.HasKey("res_versiontxt"))
        {
            ssres = PlayerPrefs.GetString("res_versiontxt");
        }
        else if (File.Exists(path))
        {
            ssres = File.ReadAllText(path);
        }

		// No version was found in either source (the file is missing or empty), so this is treated
		// as a first run.
		if (string.IsNullOrEmpty (ssres))
        {
            //如果没写，代表第一次进游戏
            PlayerPrefs.SetInt("ResVersion", 0);
            m_need_extract_internal_res = true;
            ssres = m_res_version;
        }
        else if (ConvertVersion(ssres) < ConvertVersion(program_version))
        {
            //EXE更新，需要更新资源，弹窗口更新
            File.Delete(path);
            m_need_extract_internal_res = true;
            PlayerPrefs.SetInt("ResVersion", 0);
            ssres = program_version;
        }

        // Reset here; RequestVersion turns it back on when the server reply asks for full
        // packages.
        m_need_full_res = false;
        return ssres;
    }

    /// <summary>
    /// Saves the version both in res_version.txt and in PlayerPrefs; ReadResVersion reads it on the
    /// next launch.
    /// </summary>
    private void WriteResVersion(string version)
    {
        string path = GTResourceManagerBase.GetExtPath() + "/res_version.txt";
        File.WriteAllText(path, version);
        PlayerPrefs.SetString("res_versiontxt", version);
    }

    /// <summary>
    /// Copies resources from the installed APK (a zip) into the external resource folder in two
    /// passes. The first pass lists the matching entries and totals their sizes; the second seeks
    /// to each entry and unpacks it in chunks while updating the progress bar. Completion and each
    /// early failure set m_to_request, so Update still runs the version check. Running out of space
    /// instead leaves the coroutine waiting on the quit dialog.
    /// </summary>
    IEnumerator ExtractFilesFromAPK()
    {
        string output_dir = GTResourceManagerBase.GetExtPath();
        yield return 0;

        ExtractFilesTime = 0;
        float time = Time.realtimeSinceStartup;

        // Entries under bin, InterAssetBundles and packVersion stay in the APK; every other entry
        // under assets is unpacked.
        string root = "assets";
        string asset_assetbundle_filter = root + "/AssetBundles";
        string asset_inter_assetbundle_filter = root + "/InterAssetBundles";
        string asset_bin_filter = root + "/bin";
        string asset_version = root + "/packVersion";

        string path = Application.streamingAssetsPath;
        path = path.Substring("jar:file://".Length, path.Length - "jar:file://".Length);
        string apk = path.Substring(0, path.Length - "!/assets".Length);



        Debug.Log("ios 解压开始");
        ZSInterface.Dispatch(ZSInterface.SdkFuncID.Second_Site_Extract_Begin);

        int unZipBufflen = 2 * 1024 * 1024;

        if (MallocUnZipBuffer(unZipBufflen) == false)
        {
            Debug.LogError("can't malloc memery");
            m_to_request = true;
            yield break;
        }

        System.IntPtr zip = OpenZipArchive(apk);
        if (zip == System.IntPtr.Zero)
        {
            Debug.LogError(string.Format("open zip archive : {0} failed!", apk));
            FreeUnZipBuffer();
            m_to_request = true;
            yield break;
        }
        if (GotoFirstFileInZipArchive(zip) == false)
        {
            Debug.LogError(string.Format("goto first file failed!", ""));
            CloseZipArchive(zip);
            FreeUnZipBuffer();
            m_to_request = true;
            yield break;
        }

        int targetFrameRate = Application.targetFrameRate;
        // A coroutine resumes once per frame, so a higher target rate lets extraction continue
        // more often. The previous rate is put back after the archive is closed.
        Application.targetFrameRate = 120;

        ulong filenum = 0, filepos = 0, extraSize = 0, extraSizeAll = 0;
        System.IntPtr filepath = System.IntPtr.Zero;
        List<ZipFileData> filelist = new List<ZipFileData>();

        int count = 0;
        bool findnext = true;

        while (findnext)
        {
            // The three excluded prefixes are tested first, so an entry under assets/bin is
            // skipped even though it also starts with assets. Because && short-circuits, entry
            // info is fetched only for names that pass the filter.
            if (!(IsCurrentFileNameStartWith(zip, asset_bin_filter)
                  || IsCurrentFileNameStartWith(zip, asset_inter_assetbundle_filter)
                  || IsCurrentFileNameStartWith(zip, asset_version))
                && IsCurrentFileNameStartWith(zip, root)
                && GetCurrentFileInfoInZipArchive(zip, ref filepath, ref extraSize, ref filenum, ref filepos))
            {
                count++;
                extraSizeAll += extraSize;
                ZipFileData data = new ZipFileData();
                data.filename = Marshal.PtrToStringAnsi(filepath);
                data.filenum = (int)filenum;
                data.filepos = (int)filepos;
                filelist.Add(data);
            }

            findnext = GotoNextFileInZipArchive(zip);
        }
        // From here on, extraSize is reused as the running count of bytes written across all
        // entries.
        extraSize = 0;
        float updateTime = Time.realtimeSinceStartup;

        foreach (ZipFileData item in filelist)
        {
            if (GotoFilePosInZipArchive(zip, item.filenum, item.filepos))
            {
                // Drops the leading "assets" from the entry name, so "assets/AssetBundles/ui.pak"
                // is written to <ext path>/AssetBundles/ui.pak.
                string output = string.Format("{0}{1}", output_dir, item.filename.Substring(root.Length));
                // An entry whose resolved path falls outside the output folder, for example
                // through ".." segments, is logged and skipped.
                if (!IsInsideFolder(output_dir, output))
                {
                    Debug.LogError("skip zip entry outside resource folder: " + item.filename);
                    continue;
                }
                FileInfo fi = new FileInfo(output);
                // Creates any missing parent folders before the native writer opens the file.
                if (!fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }
                if (BeginUnCompress(zip, output))
                {
                    int extra = UnCompress(zip);
                    // Out of space: the dialog swaps the normal labels for the no-space text and
                    // sets nomore_memory, so the button quits the app. The coroutine then yields
                    // forever without unpacking anything more.
                    if (extra == -1)
                    {
                        nomore_memory = true;
                        m_dialog_label_title.gameObject.SetActive(false);
                        m_dialog_label_size.gameObject.SetActive(false);
                        m_dialog_label_netstate.gameObject.SetActive(false);
                        m_dialog_label_one_text.text = Localization.Get("LABEL_NOMORE_USABLE_SPACE");
                        m_dialog_label_one_text.gameObject.SetActive(true);
                        m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_SURE");
                        m_dialog.SetActive(true);
                        EndUnCompress(zip);
                        while (true)
                        {
                            yield return 0;
                        }
                    }
                    // Loops until UnCompress reports 0 for this entry; each positive result is
                    // added to the running byte count.
                    while (extra != 0)
                    {
                        if (extra > 0)
                        {
                            extraSize += (ulong)extra;
                        }
                        extra = UnCompress(zip);
                        if (extra == -1)
                        {
                            nomore_memory = true;
                            m_dialog_label_title.gameObject.SetActive(false);
                            m_dialog_label_size.gameObject.SetActive(false);
                            m_dialog_label_netstate.gameObject.SetActive(false);
                            m_dialog_label_one_text.text = Localization.Get("LABEL_NOMORE_USABLE_SPACE");
                            m_dialog_label_one_text.gameObject.SetActive(true);
                            m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_SURE");
                            m_dialog.SetActive(true);
                            EndUnCompress(zip);

                            while (true)
                            {
                                yield return 0;
                            }
                        }
                        // The progress bar is refreshed, and a frame yielded, at most once every
                        // m_update_delay (0.3 s), so small chunks don't each cost a frame.
                        // Example: 30 MB written out of 120 MB shows 25%.
                        if (Time.realtimeSinceStartup - updateTime >= m_update_delay)
                        {
                            updateTime = Time.realtimeSinceStartup;
                            UpdateProgress((int)((extraSize / (float)extraSizeAll) * 100));
                            yield return 0;
                        }
                    }
                    EndUnCompress(zip);
                }
            }

        }
        CloseZipArchive(zip);
        FreeUnZipBuffer();

        Application.targetFrameRate = targetFrameRate;

        ExtractFilesTime = Time.realtimeSinceStartup - time;
        GTDebug.LogError("uncompress cost：" + ExtractFilesTime);

        // Writes the version so that the next launch's ReadResVersion finds it and doesn't extract
        // again.
        WriteResVersion(m_res_version);

        yield return 0;

        // Hands control to Update, which starts RequestVersion on the next frame.
        m_to_request = true;
        UpdateProgress(100f);
        UpdateLabel(string.Empty);
        ExtractFilesTime = Time.time - ExtractFilesTime;

        Debug.Log("ios 解压结束");
        ZSInterface.Dispatch (ZSInterface.SdkFuncID.Second_Site_Extract_End);
        UserActionUploader.uploadAction(UserActionUploader.Action.ExtractEnd,null);
    }

    /// <summary>
    /// Unpacks a downloaded package zip into the external resource folder, using the same two-pass
    /// scheme as ExtractFilesFromAPK. It takes every entry and keeps each full name. Setup failures
    /// set m_extract_failed, which OnOneFileDone turns into a download error; unlike the APK pass,
    /// it sets no request flag when it finishes.
    /// </summary>
    IEnumerator ExtractResFromCPlus(string path)
    {
        string output_dir = GTResourceManagerBase.GetExtPath();

        int unZipBufflen = 2 * 1024 * 1024;
        if (MallocUnZipBuffer(unZipBufflen) == false)
        {
            Debug.LogError("can't malloc memery");
            m_extract_failed = true;
            yield break;
        }

        System.IntPtr zip = OpenZipArchive(path);
        if (zip == System.IntPtr.Zero)
        {
            Debug.LogError(string.Format("open zip archive : {0} failed!", path));
            FreeUnZipBuffer();
            m_extract_failed = true;
            yield break;
        }
        if (GotoFirstFileInZipArchive(zip) == false)
        {
            Debug.LogError(string.Format("goto first file failed!", ""));
            CloseZipArchive(zip);
            FreeUnZipBuffer();
            m_extract_failed = true;
            yield break;
        }

        UpdateLabel(Localization.Get("LABEL_STATE_UNCOMPRESS"));

        int targetFrameRate = Application.targetFrameRate;
        Application.targetFrameRate = 120;

        ulong filenum = 0, filepos = 0, extraSize = 0, extraSizeAll = 0;
        System.IntPtr filepath = System.IntPtr.Zero;
        List<ZipFileData> filelist = new List<ZipFileData>();

        int count = 0;
        bool findnext = true;

        while (findnext)
        {
            if (GetCurrentFileInfoInZipArchive(zip, ref filepath, ref extraSize, ref filenum, ref filepos))
            {
                count++;
                extraSizeAll += extraSize;
                ZipFileData data = new ZipFileData();
                data.filename = Marshal.PtrToStringAnsi(filepath);
                data.filenum = (int)filenum;
                data.filepos = (int)filepos;
                filelist.Add(data);
            }

            findnext = GotoNextFileInZipArchive(zip);
        }
        extraSize = 0;
        float updateTime = Time.realtimeSinceStartup;
        foreach (ZipFileData item in filelist)
        {
			if (GotoFilePosInZipArchive(zip, item.filenum, item.filepos))
            {
                // Entry names are appended under the folder unchanged, so "ui/main.pak" becomes
                // <ext path>/ui/main.pak.
                string output = string.Format("{0}/{1}", output_dir, item.filename);
                Debug.LogError("output=" + output);
                if (!IsInsideFolder(output_dir, output))
                {
                    Debug.LogError("skip zip entry outside resource folder: " + item.filename);
                    continue;
                }
                FileInfo fi = new FileInfo(output);
                if (!fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }
                if (BeginUnCompress(zip, output))
                {
                    int extra = UnCompress(zip);
                    if (extra == -1)
                    {
                        nomore_memory = true;
                        m_dialog_label_title.gameObject.SetActive(false);
                        m_dialog_label_size.gameObject.SetActive(false);
                        m_dialog_label_netstate.gameObject.SetActive(false);
                        m_dialog_label_one_text.text = Localization.Get("LABEL_NOMORE_USABLE_SPACE");
                        m_dialog_label_one_text.gameObject.SetActive(true);
                        m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_SURE");
                        m_dialog.SetActive(true);
                        EndUnCompress(zip);
                        while (true)
                        {
                            yield return 0;
                        }
                    }
                    while (extra != 0)
                    {
                        if (extra > 0)
                        {
                            extraSize += (ulong)extra;
                        }
                        extra = UnCompress(zip);
                        if (extra == -1)
                        {
                            nomore_memory = true;
                            m_dialog_label_title.gameObject.SetActive(false);
                            m_dialog_label_size.gameObject.SetActive(false);
                            m_dialog_label_netstate.gameObject.SetActive(false);
                            m_dialog_label_one_text.text = Localization.Get("LABEL_NOMORE_USABLE_SPACE");
                            m_dialog_label_one_text.gameObject.SetActive(true);
                            m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_SURE");
                            m_dialog.SetActive(true);
                            EndUnCompress(zip);
                            while (true)
                            {
                                yield return 0;
                            }
                        }
                        if (Time.realtimeSinceStartup - updateTime >= m_update_delay)
                        {
                            updateTime = Time.realtimeSinceStartup;
                            UpdateProgress((int)((extraSize / (float)extraSizeAll) * 100));
                            yield return 0;
                        }
                    }
                    EndUnCompress(zip);
                }
            }
        }
        CloseZipArchive(zip);
        FreeUnZipBuffer();

        Application.targetFrameRate = targetFrameRate;

    }

    /// <summary>
    /// Resolves both paths to absolute form and tests the prefix against the folder plus a trailing
    /// separator. So "/sd/res" doesn't accept "/sd/res2/a.pak", and "/sd/res/../x" resolves to
    /// "/sd/x" and is rejected. An empty base is taken to mean the current directory.
    /// </summary>
    private static bool IsInsideFolder(string baseDir, string path)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Yields one frame, then runs ExtractResFromCPlus to completion; the caller reads
    /// m_extract_failed afterwards.
    /// </summary>
    IEnumerator ExtractResPackage(string path)
    {
        yield return 0;
        yield return StartCoroutine(ExtractResFromCPlus(path));
    }
    #region -- http post --

    #region -- GetJsonByHTTP --

    /// <summary>
    /// A blocking GET with a 2-second timeout that returns the body read as UTF-8. On success error
    /// is null. Any exception, including a timeout or an HTTP error status, gives an empty string
    /// with the exception text in error.
    /// </summary>
    public static string HttpGet(string Url, out string error)
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "GET";
            request.ContentType = "text/html;charset=UTF-8";
            request.Timeout = 2000;


            using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            using Stream myResponseStream = response.GetResponseStream();
            using StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
            string retString = myStreamReader.ReadToEnd();
            myStreamReader.Close();
            myResponseStream.Close();

            error = null;
            return retString;

        }
        catch (Exception e)
        {
            error = e.ToString();
            return string.Empty;
        }

    }
    #endregion
    #endregion

    /// <summary>
    /// Picks the server tag sent as the server parameter of the update request. Outside China it is
    /// "testgoogle150" when isGoogle is set and "test150" otherwise. In China the tag depends on
    /// the game channel and, for the app-store build, on Hosts.appstorePackType.
    /// </summary>
    private string getUpdateServer()
    {
        if (Language.nation != Language.Nation.China)
        {
            string Upserver = "test150";

            if (isGoogle)
            {
                return "testgoogle150";
            }

            if (!String.IsNullOrEmpty(Upserver))
            {
                return Upserver;
            }
            return "test150";
        }
        else
        {
            if (ZSInterface.getChannel().Equals("Sdk_yingyongbao"))
            {
                return "yingyongbao135";
            }
            else if (ZSInterface.isIosObsaLiaAppStore())
            {
                if (Hosts.appstorePackType == Hosts.AppStorePackType.One)
                {
                    return "AppStoreOne150";
                }
                else if (Hosts.appstorePackType == Hosts.AppStorePackType.Two)
                {
                    return "AppStoreTwo140";
                }
                return "AppStore140";
            }

            return "GongCe170";
        }
    }

    /// <summary>
    /// Holds the x, y and z position and the y rotation from the last update reply in the x, y, z
    /// and w components. It is zero when the reply left out any of the four values.
    /// </summary>
    public static Vector4 ScenePos
    {
        get { return scenePos; }
    }

    /// <summary>
    /// The scene name from the last reply that carried a resources object, or
    /// defaultManageSceneName when that reply had no senename.
    /// </summary>
    public static string SceneName
    {
        get { return sceneName; }
    }

    public static Dictionary<string, string> maps = new Dictionary<string, string>() { { "a", "b" } };

    /// <summary>
    /// Per-category values from the reply's resources object; GetJudgeTypes fills in 1 for any
    /// category that is missing or not an integer.
    /// </summary>
    public static Dictionary<string, int> JudgeTypes
    {
        get { return judgeTypes; }
    }

    bool isGoogle = false;

	#region AppeXamineType: 0 正式环境  1 上架伪装  2 步骤版
    /// <summary>
    /// True for any value above 0, including the interim value RequestVersion sets before its reply
    /// arrives.
    /// </summary>
    public static bool IsCamouflageState
    {
        get
        {
            return _appeXamineType > 0;
        }
    }
    
    static int _appeXamineType = 0;
    #endregion

    static Vector4 scenePos = new Vector4();
    static string sceneName = string.Empty;
    /// <summary>
    /// Logs device details to the account server first, then asks the update server what to
    /// download. Results go into fields and flags: m_error on a network or result error,
    /// m_RetryJson plus a dialog on an unreadable reply, and otherwise m_to_download with m_update,
    /// m_update_program, m_packages and m_size_total filled in for Update to act on.
    /// </summary>
    IEnumerator RequestVersion()
    {        
       _appeXamineType = 0;

        UserActionUploader.uploadAction(UserActionUploader.Action.UpdateCheckBegin, null);

        #region 发送设备数据统计

        // Every device value is URL-escaped. A reply of "0" marks this as the first login on the
        // device.
        string statisticsUserDevice_url = "http://" + Hosts.accountServer + "/master/GM/api/loginstall?onlyid=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) + "&deviceName=" + WWW.EscapeURL(SystemInfo.deviceName) + "&deviceModel=" + WWW.EscapeURL(SystemInfo.deviceModel) + "&operatingSystem=" +
            WWW.EscapeURL(SystemInfo.operatingSystem) + "&systemMemorySize=" + WWW.EscapeURL(SystemInfo.systemMemorySize.ToString()) + "&deviceType=" + WWW.EscapeURL(SystemInfo.deviceType.ToString()) + "&mark=1";


        WWW www_device = new WWW(statisticsUserDevice_url);
        yield return www_device;
        string result_error = www_device.error;
        string result_txt = www_device.text;
        if (!String.IsNullOrEmpty(result_error))
        {
            GTDebug.LogError(" request error:" + result_error);
        }
        else
        {
            Debug.Log("result_txt" + result_txt);
            // A reply that isn't an integer leaves isFirstLogin unchanged.
            try
            {
                if (int.Parse(result_txt) == 0)
                {
                    isFirstLogin = true; //第一次登陆游戏
                }
                else
                {
                    isFirstLogin = false;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        // 初步伪装
        _appeXamineType = 1;

        // Summary sent with UpdateCheckEnd: "NoUpdate", "UpdateProgram", or the download size in
        // megabytes.
        string actionSize = "NoUpdate";
        string updatefull = "0";
        if (m_need_full_res)
        {
            updatefull = "1";
        }
        else
        {
            updatefull = "0";
        }

        string platform = "Android";
        string server = getUpdateServer();
		// The current resource version, platform, channel, server tag and full-package flag let
		// the server decide which packages to offer.
		string url = "http://" + Hosts.updateServer + "/def/res_update.php"
            + "?version=" + m_res_version + "&platform=" + platform + "&channel=" + channel + "&server=" + server + "&updatefull=" + updatefull + "&gamechannel=" + ZSInterface.getChannel() + "&edition="+ZSInterface.appVersion;

        Debug.Log(url);

        float requestBeginTime = Time.realtimeSinceStartup;

        WWW www = new WWW(url);
        yield return www;



        string error = www.error;
        string txt = www.text;
        // Network failure: Update shows the retry dialog. Because no package download has started
        // yet, retrying skips the update and loads the main scene.
        if (!String.IsNullOrEmpty(error))
        {
            m_error = true;
            m_errorLogTips.AppendFormat("this version request error and error message={0},beginTime:{1}and endTime:{2}", error, requestBeginTime, Time.realtimeSinceStartup);
            yield break;
        }

        GTDebug.Log(txt);

        LitJson.JsonData result = null;
        try
        {
            result = LitJson.JsonMapper.ToObject(txt);
        }
        catch (System.Exception e)
        {
            m_errorLogTips.AppendFormat("update json parse error!json={0},url={1},catch error message={2}", txt, url, e.Message);

            m_dialog_label_title.gameObject.SetActive(false);
            m_dialog_label_size.gameObject.SetActive(false);
            m_dialog_label_netstate.gameObject.SetActive(false);
            m_dialog_label_one_text.text = Localization.Get("LABEL_ERROR_RETRY");
            m_dialog_label_one_text.gameObject.SetActive(true);
            m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_RETRY");
            m_dialog.SetActive(true);
            m_RetryJson = true;

            GTDebug.LogError("update json parse error!json=" + txt + "\n url=" + url);
            GTDebug.LogError("RequestVersion parse json catch error message=" + e.Message);

            yield break;
        }

        // A non-zero result code is handled the same way as a network error.
        if ((int)(result["result"]) != 0)
        {
            m_error = true;
            GTDebug.LogError("res version result error:" + (string)(result["error"]));
            m_errorLogTips.AppendFormat("request version result error!!result={0}", (string)(result["error"]));
            yield break;
        }

        if (!result.Keys.Contains("update_full"))
        {
            m_need_full_res = false;
        }
        else
        {
            // A full update deletes the local .pak files (but not the resource folders) before
            // anything is downloaded.
            m_need_full_res = (bool)(result["update_full"]);
            if (m_need_full_res)
            {
                deleteBigRes(false);
            }
        }

        // No yield follows in this method, so Update only sees this flag after the rest of the
        // reply below has been read.
        m_to_download = true;

        // The server's judge value replaces the interim 1. Without it the state stays at 1, which
        // makes Update skip the update.
        if (result.Keys.Contains("judge"))
        {
            string judge = result["judge"].ToString();
			_appeXamineType = int.Parse(judge);
        }
        else
        {
            _appeXamineType = 1;
        }



        // judgeTypes is rebuilt from scratch, so GetJudgeTypes can Add each key once without a
        // duplicate-key exception.
        if (result.Keys.Contains("resources"))
        {
            judgeTypes = new Dictionary<string, int>();
            LitJson.JsonData judgeType = result["resources"];
            GetJudgeTypes(judgeType, "logUI");
            GetJudgeTypes(judgeType, "logo");
            GetJudgeTypes(judgeType, "scenario");
            GetJudgeTypes(judgeType, "role");
            GetJudgeTypes(judgeType, "mainUI");
            GetJudgeTypes(judgeType, "skill1");
            GetJudgeTypes(judgeType, "skill2");
            GetJudgeTypes(judgeType, "skill3");
            GetJudgeTypes(judgeType, "skill4");
            GetJudgeTypes(judgeType, "levels");
            GetJudgeTypes(judgeType, "monster");
            GetJudgeTypes(judgeType, "actxml");

            //config xyz 坐标 和 rotation

            if (judgeType.Keys.Contains("senepositonx") && judgeType.Keys.Contains("senepositony") && judgeType.Keys.Contains("senepositonz") && judgeType.Keys.Contains("scenerotationy"))
            {

                // All four keys must be present. Each value is parsed as a float from its string
                // form; if any key is missing the result is Vector4.zero.
                scenePos = new Vector4(float.Parse(judgeType["senepositonx"].ToString())
                    , float.Parse(judgeType["senepositony"].ToString())
                    , float.Parse(judgeType["senepositonz"].ToString())
                    , float.Parse(judgeType["scenerotationy"].ToString())
                    );
            }
            else
            {
                scenePos = Vector4.zero;
            }

            if (judgeType.Keys.Contains("senename"))
            {
                sceneName = (string)judgeType["senename"];
            }
            else
            {
                sceneName = defaultManageSceneName;
            }

            foreach (KeyValuePair<string, int> item in judgeTypes)//输出字典
            {
                Debug.Log(item.Key + "------------------------" + item.Value);
            }
        }


        // When update is true and update_program is false, the update_packages object is read.
        // Each of its values is one package, and the list is later sorted by version.
        m_update = (bool)(result["update"]);
        if (!m_update)
        {
            GTDebug.Log("it is the most new version");
            actionSize = "NoUpdate";
        }
        else
        {
            // 行为: 蓝色弹出更新界面,游戏第二次启动
			string urlUpdate = "http://" + Hosts.accountServer + "/master/GM/api/logupdate?version=" + m_res_version + "&onlyid=" + UnityEngine.WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) + "&mark=1";
            WWW wwwUrlUpdate = new WWW(urlUpdate);

			m_update_program = (bool)(result["update_program"]);
            if (m_update_program)
            {
                GTDebug.Log("must update the program");
                // Kept in a static field so that Update and UpdateDialogClickListener can open it.
                m_url_program = (string)(result["url_program"]);
                actionSize = "UpdateProgram";
            }
            else
            {
                //解析json数据
                LitJson.JsonData update_packages = result["update_packages"];
                m_packages = new List<LitJson.JsonData>();
                foreach (string k in update_packages.Keys)
                {
                    LitJson.JsonData pack = update_packages[k];
                    m_packages.Add(pack);
                }
                ProcessPackages();
                GTDebug.Log(string.Format("found {0} file package to be download.", m_packages.Count));
                // The total bytes converted to megabytes, so 5242880 bytes gives "5M".
                actionSize = m_size_total * 1.0f / (1024 * 1024) + "M";
            }
        }

		UserActionUploader.uploadAction(UserActionUploader.Action.UpdateCheckEnd,new string[]{actionSize});

    }

    /// <summary>
    /// Adds the target key's integer value to judgeTypes. A missing key, or a value that doesn't
    /// parse as an integer, is stored as 1. Example: "scenario": "0" stores 0, while "scenario":
    /// "x" stores 1.
    /// </summary>
    private void GetJudgeTypes(JsonData data, string target)
    {
        if (data.Keys.Contains(target))
        {
            string result = data[target].ToString();
            int res;
            if (int.TryParse(result, out res))
            {
                judgeTypes.Add(target, res);
            }
            else
            {
                judgeTypes.Add(target, 1);
            }
        }
        else
        {
            judgeTypes.Add(target, 1);
        }
    }

    private Texture2D[] m_poly_frames;
    private int m_poly_frame;
    private float m_poly_update_time;
    /// <summary>
    /// Set by ReadResVersion. OnUpdateFadeInDone reads it to choose between APK extraction and
    /// going straight to the version request.
    /// </summary>
    private bool m_need_extract_internal_res;
    /// <summary>
    /// True when the server asks for full packages. DownloadPackage, ProcessPackages and
    /// UpdateFileSize then use the *_full fields instead of the *_update ones.
    /// </summary>
    private bool m_need_full_res;

    //UI_Logo
    private GameObject m_panel_logo;					//parent of logo_cover
    private UITexture m_logo_cover;

    //UI_Update
    private GameObject m_panel_update;					//parent of update_cover
    private UITexture m_update_cover;
    private UILabel m_update_label;
    private UILabel m_dialog_label_title;
    private UILabel m_dialog_label_size;
    private UILabel m_dialog_label_netstate;
    private UILabel m_dialog_label_one_text;
    private UILabel m_dialog_label_button;
    private UITexture m_dialog_button;
    private GameObject m_dialog;
    private GameObject m_progress;
    /// <summary>
    /// The m_to_* flags are raised by coroutines, callbacks or the dialog button, and cleared by
    /// Update when it acts on them.
    /// </summary>
    private bool m_to_logo_fade_out;
    private bool m_to_update_fade_in;
    private bool m_to_request;
    private bool m_to_download;
    private bool m_to_download_ok;
    private bool m_to_load_level;
    private float m_update_time;
    //UI_progress
    private UITexture m_progress_texture;
    private UITexture m_progress_poly;
    private UILabel m_progress_label;
    private UILabel m_label_ver_self;
    private UILabel m_label_ver_server;
    /// <summary>
    /// Guards m_file_size and m_file_size_wrote between OnFileWrite and UpdateFileSize.
    /// </summary>
    private object m_lock;
    /// <summary>
    /// Set when the update reply couldn't be parsed; the next button click runs RequestVersion
    /// again.
    /// </summary>
    private bool m_RetryJson = false;
    /// <summary>
    /// 解压内存不足
    /// </summary>
    private bool nomore_memory = false;
    /// <summary>
    /// 请求版本号出现问题
    /// </summary>
    private bool m_error = false;
    private bool m_error_download = false;
    private bool m_extract_failed = false;
    /// <summary>
    /// Set by Update when it shows an error dialog. It makes the button retry the current package
    /// download, or skip the update when no download has started.
    /// </summary>
    private bool m_retry = false;
    private bool m_update = false;
    private bool m_update_program = false;

    //m_update_program
    private bool m_update_full = false;
    private static string m_url_program;
    private List<LitJson.JsonData> m_packages;
    private bool m_one_file_done = false;
    /// <summary>
    /// -1 until DownloadPackages starts; after that it is the index of the package being downloaded
    /// or unpacked.
    /// </summary>
    private int m_downloading_index = -1;
    private int m_downloading_size = -1;
    /// <summary>
    /// A value of -1 means there is no unprocessed write report since UpdateFileSize last ran.
    /// </summary>
    private int m_file_size = -1;
    private int m_file_size_wrote = -1;
    /// <summary>
    /// Byte count and time at the start of the current one-second speed window; -1 before the first
    /// report.
    /// </summary>
    private int m_file_begin_size = -1;
    private float m_file_begin_time = -1;
    private float m_file_speed = 0;
    /// <summary>
    /// Sum of the chosen size field over all packages, in bytes; it is also the divisor for
    /// download progress.
    /// </summary>
    private int m_size_total = 0;
    private int m_size_total_limit = 0;
    public static float ExtractFilesTime = 0;
    /// <summary>
    /// Number of frames TestDownloadPackages takes to fill the bar.
    /// </summary>
    private readonly int m_TestFrame = 300;
    private readonly int m_TestTotalSize = 10000000;
    private readonly float m_update_delay = 0.3f;

    /// <summary>
    /// Used as SceneName when the resources object has no senename.
    /// </summary>
    private const string defaultManageSceneName = "HD-1";

    private static Dictionary<string, int> judgeTypes = new Dictionary<string, int>();

    private bool m_ShowIad = false;

    #region -- 版本资源清理策略 --

    /// <summary>
    /// Folders and files under the external path that deleteBigRes(true) removes, along with every
    /// .pak file.
    /// </summary>
    private static readonly string[] s_ResDirs = { "db", "text", "ui", "video", };
    private static readonly string[] s_ResFiles = { "DEF_DATA", "res_version.txt", "Ixnevia3D.dll" };

    /// <summary>
    /// Frame counter Update uses to wait two frames before leaving the logo.
    /// </summary>
    private int fram = 0;

    /// <summary>
    /// delete all big res pak
    /// </summary>
    private void deleteBigRes(bool allRes)
    {
        // Deletes every .pak file directly in the external resource folder. With allRes it also
        // removes the folders and files listed in s_ResDirs and s_ResFiles and the saved resource
        // version, so ReadResVersion treats the next check as a first run. Each failed deletion is
        // logged and the rest continue. Returns early when the folder doesn't exist.
        isFirstDownload = true;
        string res_down_path = GTResourceManagerBase.GetExtPath();
        if (!Directory.Exists(res_down_path))
        {
            GTDebug.LogError("GTLogoAndUpdate::deleteBigRes error!pak path is not exist!!!path=" + res_down_path);
            return;
        }
        string[] paks = Directory.GetFiles(res_down_path, "*.pak");
        if (paks != null)
        {
            for (int i = 0; i != paks.Length; ++i)
            {
                string path = paks[i];

                if (File.Exists(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        GTDebug.LogError("GTLogoAndUpdate::deleteBigRes delete pak error:" + ex.ToString() + ",path=" + path);
                    }
                }
            }
        }

        if (allRes)
        {
            for (int i = 0; i != s_ResDirs.Length; ++i)
            {
                string path = res_down_path + "/" + s_ResDirs[i] + "/";
                DeleteDirectory(path);
            }
            for (int i = 0; i != s_ResFiles.Length; ++i)
            {
                string path = res_down_path + "/" + s_ResFiles[i];
                if (File.Exists(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (System.Exception e)
                    {
                        GTDebug.LogError("GTLogoAndUpdate::deleteBigRes delete file error:" + e.ToString() + ",path=" + path);
                    }
                }
            }
            if (PlayerPrefs.HasKey("res_versiontxt"))
            {
                PlayerPrefs.DeleteKey("res_versiontxt");
            }
        }
    }

    #endregion
    /// <summary>
    /// Deletes each child folder in its own try block, so one failure doesn't stop the others, then
    /// deletes the folder recursively. A missing folder is ignored, and errors are only logged.
    /// </summary>
    void DeleteDirectory(string path)
    {
        DirectoryInfo root = new DirectoryInfo(path);
        if (root.Exists)
        {
            DirectoryInfo[] infos = root.GetDirectories();
            foreach (DirectoryInfo info in infos)
            {
                try
                {
                    info.Delete(true);
                }
                catch (Exception ex)
                {
                    GTDebug.LogError("GTLogoAndUpdater::DeleteDirectory child error=" + ex.ToString() + ",path=" + info.FullName);
                }
            }
            try
            {
                root.Delete(true);
            }
            catch (Exception ex1)
            {
                GTDebug.LogError("GTLogoAndUpdater::DeleteDirectory error=" + ex1.ToString() + ",path=" + path);
            }
        }
    }

    /// <summary>
    /// Sorts the packages by version, adds their sizes into m_size_total, and fills the dialog and
    /// version labels with the newest version, which is the last package after the sort. It indexes
    /// the last package, so at least one package is required.
    /// </summary>
    private void ProcessPackages()
    {
        //排序
        m_packages.Sort(
            delegate(JsonData a, JsonData b)
            {
                // Compares the first three dot-separated parts as numbers, so "1.8.10" sorts after
                // "1.8.9", which a plain string comparison would get wrong.
                string str_a = (string)(a["version"]);
                string str_b = (string)(b["version"]);
                string[] aver = str_a.Split('.');
                string[] bver = str_b.Split('.');
                for (int i = 0; i < 3; i++)
                {
                    int aa = Convert.ToInt32(aver[i]);
                    int bb = Convert.ToInt32(bver[i]);
                    if (aa != bb)
                    {
                        return aa - bb;
                    }
                }
                return 0;
            }

            );

        int size = 0;
        if (m_need_full_res)
        {
            for (int i = 0; i < m_packages.Count; ++i)
            {
                size = size + (int)(m_packages[i]["size_full"]);
            }
            m_size_total = size;
        }
        else
        {
            for (int i = 0; i < m_packages.Count; ++i)
            {
                size = size + (int)(m_packages[i]["size_update"]);
            }
            m_size_total = size;
        }

        string newversion = (string)(m_packages[m_packages.Count - 1]["version"]);
        // The size is shown in megabytes, so 3145728 bytes shows as 3.
        m_dialog_label_size.text = string.Format(Localization.Get("LABEL_1"), newversion, m_size_total * 1.0f / (1024 * 1024));

        m_label_ver_self.text = string.Format(Localization.Get("LABEL_VER_0"), m_res_version);
        m_label_ver_server.text = string.Format(Localization.Get("LABEL_VER_1"), newversion);
    }

    /// <summary>
    /// After the first second since startup, raises the cover's alpha by 0.05 per call. Starting
    /// from 0 it passes 1 after about 20 calls, then it is clamped to 1 and m_to_logo_fade_out is
    /// cleared.
    /// </summary>
    private void LogoFadeOut()
    {
        if (Time.time > 1)
        {
            m_logo_cover.alpha += 0.05f;
            if (m_logo_cover.alpha > 1)
            {
                m_to_logo_fade_out = false;
                m_logo_cover.alpha = 1;
                m_BlackFrame = 0;
                setScreenSolution();
            }
        }
    }

    private void setScreenSolution()
    {
    }

    /// <summary>
    /// Swaps the logo panel for the update panel and raises the fade-in flag.
    /// </summary>
    private void OnShowUpdate()
    {
        m_panel_logo.SetActive(false);
        m_panel_update.SetActive(true);
        m_to_update_fade_in = true;
    }

    /// <summary>
    /// The mirror of LogoFadeOut: lowers the alpha by 0.05 per call, clamps it at 0, and then
    /// continues with OnUpdateFadeInDone.
    /// </summary>
    private void UpdateFadeIn()
    {
        m_update_cover.alpha -= 0.05f;
        if (m_update_cover.alpha < 0)
        {
            m_to_update_fade_in = false;
            m_update_cover.alpha = 0;
            OnUpdateFadeInDone();
        }
    }

    /// <summary>
    /// Branches on m_need_extract_internal_res. Without extraction it raises m_to_request at once.
    /// Otherwise it clears local resources, shows the progress bar at 0 and starts
    /// ExtractFilesFromAPK, which raises m_to_request when it ends.
    /// </summary>
    private void OnUpdateFadeInDone()
    {
        // 行为: 游戏解压开始
        UserActionUploader.uploadAction(UserActionUploader.Action.ExtractBegin, null);

        m_update_time = Time.time;

        if (!m_need_extract_internal_res)
        {
            GTDebug.Log("do not need to extract internal res");
            m_to_request = true;
            // 行为: 解压时间结束
            UserActionUploader.uploadAction(UserActionUploader.Action.ExtractEnd, null);
        }
        else
        {
            // Clearing first means the extraction writes into an emptied resource folder, so .pak
            // files from another version don't stay behind.
            deleteBigRes(true);
            m_progress.SetActive(true);
            m_panel_update.SetActive(true);
            m_label_ver_self.gameObject.SetActive(false);
            m_label_ver_server.gameObject.SetActive(false);
            UpdateLabel(Localization.Get("LABEL_STATE_UNCOMPRESS"));

            UpdateProgress(0);
            StartCoroutine(ExtractFilesFromAPK());
        }
    }

    /// <summary>
    /// Takes a percentage from 0 to 100. The bar width is scaled from proWidth, and the UV rect
    /// shrinks with it so the texture is cropped rather than squeezed. Example: with proWidth 400
    /// and a value of 25, the width is 100 and the UV width is 0.25.
    /// </summary>
    private void UpdateProgress(float progress)
    {
        m_progress_label.text = string.Format("{0}%", progress);//进度条文字显示 
        m_progress_texture.width = (int)(proWidth * (progress / 100.0f));//动态设置进度条长度
        m_progress_texture.uvRect = new Rect(0, 0, m_progress_texture.width / (float)proWidth, 1);
    }

    private float proWidth;

    /// <summary>
    /// Shows both version labels, resets the bar and starts downloading the first package;
    /// OnOneFileDone moves on to the next one.
    /// </summary>
    private void DownloadPackages()
    {
        m_label_ver_self.gameObject.SetActive(true);
        m_label_ver_server.gameObject.SetActive(true);
        UpdateProgress(0);
        m_progress.SetActive(true);
        int size = (int)(m_packages[0]["size_update"]);
        UpdateLabel(string.Format(Localization.Get("LABEL_STATE_UPDATE_SPEED"), size * 1.0f / (1024 * 1024), 0, m_size_total * 1.0f / (1024 * 1024)));
        m_downloading_index = 0;
        DownloadPackage(m_downloading_index);
    }

    /// <summary>
    /// Fills the bar over m_TestFrame frames (300, so frame 150 shows 50%) and then asks Update to
    /// load the main scene, without downloading anything.
    /// </summary>
    private IEnumerator TestDownloadPackages()
    {
        for (int per = 0; per < m_TestFrame; per += 1)
        {
            float pp = (per * 1.0f / m_TestFrame);
            UpdateProgress((int)(pp * 100));
            yield return 0;
        }
        m_to_load_level = true;
    }

    /// <summary>
    /// Downloads one package to &lt;ext path&gt;/&lt;version&gt;.zip, using the full or incremental
    /// URL, MD5 and size depending on m_need_full_res. The three callbacks only set fields or
    /// flags, and Update does the follow-up work.
    /// </summary>
    private void DownloadPackage(int index)
    {
        LitJson.JsonData package = m_packages[index];

        string ver = (string)(package["version"]);
        string url = string.Empty;
        string md5 = string.Empty;
        if (m_need_full_res)
        {
            url = (string)(package["url_full"]);
            md5 = (string)(package["md5_full"]);
            m_downloading_size = (int)(package["size_full"]);
        }
        else
        {
            url = (string)(package["url_update"]);
            md5 = (string)(package["md5_update"]);
            m_downloading_size = (int)(package["size_update"]);
        }

        GTFileDownloader.DonwloadFileToPath(url, GTResourceManagerBase.GetExtPath() + "/" + ver + ".zip", m_downloading_size, md5, OnFileWrite, OnFileDownloadComplete, OnFileDownloadError);
    }

    /// <summary>
    /// Stores the latest written and total byte counts under m_lock; UpdateFileSize consumes them.
    /// </summary>
    void OnFileWrite(GTFileDownloader.FileInfos info)
    {
        Monitor.Enter(m_lock);
        try
        {
            m_file_size_wrote = info.size_wrote;
            m_file_size = info.size;
        }
        finally
        {
            Monitor.Exit(m_lock);
        }
    }

    /// <summary>
    /// Only sets a flag; Update starts OnOneFileDone on the next frame.
    /// </summary>
    void OnFileDownloadComplete(GTFileDownloader.FileInfos info)
    {
        m_one_file_done = true;
    }

    /// <summary>
    /// Update turns this into the download error dialog, whose button retries the same package.
    /// </summary>
    void OnFileDownloadError(GTFileDownloader.FileInfos info)
    {
        GTDebug.LogError("OnFileDownloadError");
        m_error_download = true;
    }

    /// <summary>
    /// Unpacks the downloaded zip, then saves its version in m_res_version and res_version.txt
    /// before deleting the zip, so a later launch resumes after the last unpacked package. After
    /// the last package it marks the update as done and loads the main scene; otherwise it starts
    /// the next download.
    /// </summary>
    private IEnumerator OnOneFileDone()
    {
        LitJson.JsonData package = m_packages[m_downloading_index];
        string version = (string)(package["version"]);
        string path = GTResourceManagerBase.GetExtPath() + "/" + version + ".zip";
        GTDebug.Log("OnOneFileDone:" + path);

        Debug.Log("开始解压！！！！！！！！！！");
        ZSInterface.Dispatch(ZSInterface.SdkFuncID.Second_Site_Extract_Begin);

        // Cleared before extracting, because ExtractResFromCPlus only ever sets it on failure.
        m_extract_failed = false;
        yield return StartCoroutine(ExtractResPackage(path));
        if (m_extract_failed)
        {
            m_error_download = true;
            yield break;
        }
        m_res_version = version;
        WriteResVersion(version);

        if (File.Exists(path))
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                if (e != null)
                {
                    GTDebug.LogError("delete used zip failed!path=" + path + ",error=" + e.ToString());
                }
            }

        }

        m_downloading_index++;
        if (m_downloading_index >= m_packages.Count)
        {
            UserActionUploader.uploadAction(UserActionUploader.Action.UpdateEnd, null);
            UpdateLabel(Localization.Get("LABEL_STATE_UPDATE_DONE"));
            m_to_load_level = true;
            Debug.Log("下载的文件解压结束！！！！！！！！！！");
            ZSInterface.Dispatch(ZSInterface.SdkFuncID.Second_Site_Extract_End);
            Debug.Log("发送最新版本号");
            ZSInterface.getGameNewVersion(m_res_version);

            PlayerPrefs.SetInt("ResVersion", 1);
        }
        else
        {
            DownloadPackage(m_downloading_index);
        }
    }

    /// <summary>
    /// Runs every frame from Update. When a new write report exists, it refreshes a download speed
    /// measured over windows longer than one second and the overall progress. Example: with
    /// packages of 3 MB and 5 MB, index 1 and 1 MB written, progress is 4 MB of 8 MB, or 50%. 512
    /// KB written over 2 s shows as 256 KB/s.
    /// </summary>
    private void UpdateFileSize()
    {
        if (m_lock == null)
        {
            return;
        }
        Monitor.Enter(m_lock);
        try
        {
            // Both values stay at -1 until OnFileWrite stores a report, so frames without new data
            // do nothing here.
            if (m_file_size >= 0 && m_file_size_wrote >= 0)
            {
                if (m_file_begin_size < 0)
                {
                    m_file_begin_size = m_file_size_wrote;
                    m_file_begin_time = Time.realtimeSinceStartup;
                }
                float interval = Time.realtimeSinceStartup - m_file_begin_time;
                if (interval > 1)
                {
                    //每秒统计速度
                    m_file_speed = (m_file_size_wrote - m_file_begin_size) / interval;
                    m_file_begin_size = m_file_size_wrote;
                    m_file_begin_time = Time.realtimeSinceStartup;
                }

                // 统计各包资源总和,计算当前进度,资源总量从请求更新时获得
                int downloaded = 0;
                // Adds up the sizes of the packages before the current index; the loop stops at
                // the current package.
                for (int i = 0; i < m_packages.Count; i++)
                {
                    if (m_downloading_index > i)
                    {
                        int package_size = (int)(m_packages[i][m_need_full_res ? "size_full" : "size_update"]);
                        downloaded = downloaded + package_size;
                    }
                    else
                    {
                        break;
                    }
                }

                downloaded += m_file_size_wrote;
                float progress_ratio = 1.0f * downloaded / m_size_total;
                float progress = progress_ratio * 100;
                float size_total = m_size_total * 1.0f / (1024 * 1024);
                float size_downloaded = downloaded * 1.0f / (1024 * 1024);
                float speed = m_file_speed / 1024;//下载速度到kb
                // The speed goes negative when a new file restarts the written count below the
                // window's starting count, and it is then shown as 0.
                if (speed < 0)
                {
                    speed = 0;
                }
                UpdateLabel(string.Format(Localization.Get("LABEL_STATE_UPDATE_SPEED"), speed, size_downloaded, size_total));
                UpdateProgress(progress);
                // Resetting both values marks the report as consumed.
                m_file_size = -1;
                m_file_size_wrote = -1;
            }
        }
        finally
        {
            Monitor.Exit(m_lock);
        }
    }

    /// <summary>
    /// Returns UnityPlayer's currentActivity through JNI; the native calls and dialog calls in this
    /// class all go through it.
    /// </summary>
    public static AndroidJavaObject GetAndroidActivity()
    {
        AndroidJavaClass unityplayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        return unityplayer.GetStatic<AndroidJavaObject>("currentActivity");
    }

    /// <summary>
    /// The integer returned by the activity's GetNetState maps by position: 0 is None, 1 is Wifi, 2
    /// is Mobile.
    /// </summary>
    public enum NetState
    {
        None = 0,
        Wifi,
        Mobile
    };

    public static NetState GetNetState()
    {
        return (NetState)GetAndroidActivity().Call<int>("GetNetState");
    }

    /// <summary>
    /// Forwards a back-key press to the SDK as a forced-quit request.
    /// </summary>
    public static void OnBackKeyDown()
    {
        ZSInterface.Dispatch (ZSInterface.SdkFuncID.engine_program_force_quit);
    }

    void OpenDialogUpdateProgram()
    {
    }

    /// <summary>
    /// Android dialog listener. An id of -1 is DialogInterface.BUTTON_POSITIVE, and only that
    /// button exits the app.
    /// </summary>
    private class ExitDialogClickListener : AndroidJavaProxy
    {
        public ExitDialogClickListener()
            : base("android.content.DialogInterface$OnClickListener")
        {
        }

        public void onClick(AndroidJavaObject dialog, int id)
        {
            if (id == -1)
            {
                GetAndroidActivity().Call("Exit");
            }
        }
    }

    /// <summary>
    /// The positive button opens the program download URL; any button then exits the app.
    /// </summary>
    private class UpdateDialogClickListener : AndroidJavaProxy
    {
        public UpdateDialogClickListener()
            : base("android.content.DialogInterface$OnClickListener")
        {
        }

        public void onClick(AndroidJavaObject dialog, int id)
        {
            if (id == -1)
            {
                Application.OpenURL(m_url_program);
            }
            GetAndroidActivity().Call("Exit");
        }
    }

    /// <summary>
    /// Any button exits, because the game can't run without the external path.
    /// </summary>
    private class PathErrorDialogClickListener : AndroidJavaProxy
    {
        public PathErrorDialogClickListener()
            : base("android.content.DialogInterface$OnClickListener")
        {
        }

        public void onClick(AndroidJavaObject dialog, int id)
        {
            GetAndroidActivity().Call("Exit");
        }
    }

    /// <summary>
    /// Switches the button texture between the pressed and normal images on press and release.
    /// </summary>
    private void OnPressButton(GTUIEventDispatcher.Event e)
    {
        if (e.press_is_down)
        {
            Texture2D tex = Resources.Load<Texture2D>("ui/update/button_press");
            m_dialog_button.mainTexture = tex;
        }
        else
        {
            Texture2D tex = Resources.Load<Texture2D>("ui/update/button");
            m_dialog_button.mainTexture = tex;
        }
    }

    /// <summary>
    /// Shared handler for the single dialog button, with checks in priority order. Out of space
    /// quits the app; an unreadable reply runs RequestVersion again; an error retries the current
    /// package or, if no download has started, skips the update. Otherwise the click confirms the
    /// offered update.
    /// </summary>
    private void OnClickButton()
    {
        m_dialog.SetActive(false);

        if (nomore_memory)
        {
            nomore_memory = false;
            Application.Quit();
            return;
        }
        if (m_RetryJson)
        {
            m_RetryJson = false;
            StartCoroutine(RequestVersion());
            return;
        }

        if (m_retry)
        {
            if (m_downloading_index >= 0)
            {
                DownloadPackage(m_downloading_index);
                return;
            }
            m_update = false;
            m_to_download_ok = true;
        }
        else
        {
            Debug.Log("玩家点击确定开始更新下载,设置买点");
            ZSInterface.Dispatch(ZSInterface.SdkFuncID.Second_Site_Extract_Confirm);
            // 行为: 玩家点击确定开始更新下载
            UserActionUploader.uploadAction(UserActionUploader.Action.UpdateBegin, null);

            m_to_download_ok = true;
        }
    }

    /// <summary>
    /// Drives the flow by checking flags in a fixed order each frame. A flag raised earlier in this
    /// method, such as m_to_download_ok inside the m_to_download block, is handled in the same
    /// frame.
    /// </summary>
    void Update()
    {
        if (m_to_logo_fade_out)
        {
            // Waits two frames, then performs the same hand-over as playLogoCg.
            if (fram < 2)
            {
                fram++;
            }
            else
            {
                m_update_cover.gameObject.SetActive(false);
                OnUpdateFadeInDone();
                OnShowUpdate();
                m_to_logo_fade_out = false;
                fram = 0;
            }
        }
        if (m_to_request)
        {
            m_to_request = false;
            StartCoroutine(RequestVersion());
        }
        if (m_error)
        {
            m_error = false;
            m_retry = true;
            m_dialog_label_title.gameObject.SetActive(false);
            m_dialog_label_size.gameObject.SetActive(false);
            m_dialog_label_netstate.gameObject.SetActive(false);
            m_dialog_label_one_text.text = Localization.Get("LABEL_ERROR_RETRY");
            m_dialog_label_one_text.gameObject.SetActive(true);
            m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_RETRY");
            m_dialog.SetActive(true);
        }
        if (m_error_download)
        {
            m_error_download = false;
            m_retry = true;
            m_dialog_label_title.gameObject.SetActive(false);
            m_dialog_label_size.gameObject.SetActive(false);
            m_dialog_label_netstate.gameObject.SetActive(false);
            m_dialog_label_one_text.text = Localization.Get("LABEL_ERROR_DOWNLOAD");
            m_dialog_label_one_text.gameObject.SetActive(true);
            m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_RETRY");
            m_dialog.SetActive(true);
        }
        // Decides whether the offered update is shown. No download size together with no program
        // update, or exam state 1, turns the update off. Otherwise the dialog is filled in for a
        // program or package update and waits for the button.
        if (m_to_download)
        {
            m_to_download = false;
            if (m_size_total <= 0 && !m_update_program)//如果不需要更换游戏内容
            {
                m_update = false;
            }

			if(_appeXamineType == 1)
            {
                Debug.Log("jump update!!!!");
                m_update = false;
            }

            if (m_update)
            {
                if (m_update_program)
                {
                    //如果大版本号不同需要提醒玩家更新游戏
                    //弹窗口
                    if (m_dialog_label_title != null)
                        m_dialog_label_title.cachedGameObject.SetActive(false);
                    if (m_dialog_label_size != null)
                        m_dialog_label_size.cachedGameObject.SetActive(false);
                    if (m_dialog_label_netstate != null)
                        m_dialog_label_netstate.cachedGameObject.SetActive(false);
                    // For a program update, the dialog text is fetched from the notice service
                    // with id 11.
                    StartCoroutine(ReqSerState_Notice(11));
                }
                else
                {
                    if (m_dialog_label_title != null)
                        m_dialog_label_title.cachedGameObject.SetActive(true);
                    if (m_dialog_label_size != null)
                        m_dialog_label_size.cachedGameObject.SetActive(true);
                    if (m_dialog_label_netstate != null)
                    {
                        switch (GetNetState())
                        {
                            case NetState.Wifi:
                                m_dialog_label_netstate.text = Localization.Get("LABEL_2_WIFI");
                                break;
                            case NetState.Mobile:
                                m_dialog_label_netstate.text = Localization.Get("LABEL_2_MOBILE");
                                break;
                            case NetState.None:
                                m_dialog_label_netstate.text = string.Empty;
                                break;
                        }
                        m_dialog_label_netstate.cachedGameObject.SetActive(true);
                    }
                    if (m_dialog_label_one_text != null)
                        m_dialog_label_one_text.cachedGameObject.SetActive(false);
                }

                if (m_dialog_label_button != null)
                    m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_UPDATE");
                m_dialog.SetActive(true);
            }
            else
            {
                // There is nothing to show, so the flow continues at once.
                m_to_download_ok = true;
            }
        }
        if (m_to_download_ok)
        {
            m_to_download_ok = false;
            if (m_update)
            {
                if (m_update_program)
                {
                    Application.OpenURL(m_url_program);
                }
                else
                {
                    DownloadPackages();
                }
            }
            else
            {
                // With no update, the begin and end actions are reported one after the other, and
                // then the main scene is loaded.
                UserActionUploader.uploadAction(UserActionUploader.Action.UpdateBegin, null);
                UserActionUploader.uploadAction(UserActionUploader.Action.UpdateEnd, null);
                UpdateLabel(Localization.Get("LABEL_STATE_NEWEST_VERSION"));
                m_to_load_level = true;
            }

        }
        if (m_one_file_done)
        {
            m_one_file_done = false;
            StartCoroutine(OnOneFileDone());
        }
        if (m_to_load_level)
        {
            m_to_load_level = false;
            OnLoadLevel();
        }
        // Runs every frame, but does nothing until the lock exists and a write report has arrived.
        UpdateFileSize();
    }

    /// <summary>
    /// Fills url_PHPNotice with the notice id and language 0, polls the request for up to 5
    /// seconds, and shows the reply as the dialog text. A timeout or an empty reply falls back to
    /// the localized LABEL_UPDATE_PROGRAM.
    /// </summary>
    public IEnumerator ReqSerState_Notice(int id)
    {
        string url = string.Empty;

        url = url_PHPNotice;

        int language = 0;

        url = string.Format(url, id, language);

        WWW www = new WWW(url);

        GTDebug.LogError("提示请求PHP地址,文本有问题在浏览器输入:" + url);
        float time_begin = Time.realtimeSinceStartup;
        while (!www.isDone && Time.realtimeSinceStartup - time_begin <= 5f)
        {
            yield return 0;
        }

        string text = string.Empty;
        if (!www.isDone)
        {  // 默认提示更新
            text = Localization.Get("LABEL_UPDATE_PROGRAM");
        }
        else
        {
            text = www.text;
        }

        if (String.IsNullOrEmpty(text))
        {
            text = Localization.Get("LABEL_UPDATE_PROGRAM");
        }

        m_dialog_label_one_text.text = text;
        m_dialog_label_one_text.gameObject.SetActive(true);

    }

    private void OnLoadLevel()
    {
        // A value of -1 returns the frame rate to the platform default, replacing the 60 and 120
        // used on this screen; then the defenders scene is loaded.
        Application.targetFrameRate=-1;
        Application.LoadLevel("defenders");
    }

    int m_BlackFrame = -1;
    private static GTUIManagerBase.screenMode screenModeInstance = GTUIManagerBase.screenMode.normal;

    private float getScreenScale()
    {
        float max_width = 960;
        float max_height = 640;

        float min_width = 1136;
        float min_height = 768;

        float width = Screen.width;
        float height = Screen.height;
        float scale = 1;

        // Matches an aspect ratio near 2:1 in either orientation. A 2160×1080 screen has ratio 2.0
        // and short side 1080, so the scale is 0.5916 and the mode becomes maxScreen. A 1920×960
        // screen of the same ratio falls through to the rules below.
        if ((width / height >= 1.9f && width / height <= 2.1f) || (height / width >= 1.9f && height / width <= 2.1f))
        {
            float scaleScreen = 1;
            int short_side = Screen.height >= Screen.width ? Screen.width : Screen.height;
            if (short_side >= 1080)
            {
                scaleScreen = 1080f / short_side;
                scale = 0.5916f * scaleScreen;
                screenModeInstance = GTUIManagerBase.screenMode.maxScreen;
            }
        }
        // iPhone X
        if (Screen.width == 2436 && Screen.height == 1125)
        {
            // 2436×1125 has a ratio of about 2.17, outside the band above, so this exact size gets
            // its own fixed scale.
            scale = 0.5916f;
            screenModeInstance = GTUIManagerBase.screenMode.iPhoneX;
            return scale;
        }

        // screenModeInstance is static, so once maxScreen is set, later calls also return here.
        if (screenModeInstance == GTUIManagerBase.screenMode.maxScreen)
        {
            return scale;
        }
        // Small screens are scaled up by the larger ratio: 800×600 gives max(1.2, 1.07) = 1.2.
        // Large screens are scaled down by the smaller ratio: 1920×1080 gives min(0.59, 0.71),
        // about 0.59. Sizes within both bounds keep a scale of 1.
        if (width < max_width || height < max_height)
        {
            float sw = max_width / width;
            float sh = max_height / height;
            scale = Mathf.Max(sw, sh);
        }
        else if (width > min_width || height > min_height)
        {
            float sw = min_width / width;
            float sh = min_height / height;
            scale = Mathf.Min(sw, sh);
        }

        // VR mode doubles the scale. The maxScreen and fixed-size returns above are never doubled.
        return GTLauncher.IsVRMode() ? (scale * 2) : scale;
    }

    /// <summary>
    /// Stops the file downloader when this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        GTFileDownloader.Abort();
    }
}
