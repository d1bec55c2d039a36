using System.Collections;
using System.Collections.Generic;
using EasyMobile;
using EasyMobile.Internal;
using UnityEngine;

/// <summary>
/// Saves screenshots as PNG files under persistentDataPath and opens EasyMobile share sheets.
/// </summary>
public class ShareManager : Singleton<ShareManager>
{
    public Texture2D Logo;
    private string TwoStepScreenshotPath;
    public string gameMomentScreenshotFilePath;
    public string gameProductScreenshotFilePath;

    #region 测试截图
    string OneStepScreenshotName = "EM_OneStepScreenshot";
    public string gameMomentScreenshotName = "Share_GameMoment";
    public string gameProductScreenshotName = "Share_GameProduct";
    #endregion

    #region Lifecycle Methods

    void Awake()
    {
        // Make sure EasyMobile is initialized before anything.
        if (!RuntimeManager.IsInitialized())
        {
            RuntimeManager.Init();
        }
    }
    #endregion

    #region Sharing

    /// <summary>
    /// Save Game Product Screenshot
    /// </summary>
    /// <param name="isIgnoreUI">need ignore ui</param>
    public void SaveGameProductScreenshot(bool isIgnoreUI = false)
    {
        // The capture runs at end of frame. gameProductScreenshotFilePath is set only after the
        // coroutine runs, not when this method returns.
        StartCoroutine(CRSaveGameProductScreenshot(isIgnoreUI));
    }
    /// <summary>
    /// Save Game Product Screenshot
    /// </summary>
    /// <param name="isIgnoreUI">need ignore ui</param>
    private IEnumerator CRSaveGameProductScreenshot(bool isIgnoreUI = false)
    {
        // Waits for end of frame so the frame has finished rendering before the capture.
        yield return new WaitForEndOfFrame();
        gameProductScreenshotFilePath = SaveScreenShot(gameProductScreenshotName, isIgnoreUI);
    }

    /// <summary>
    /// Save Game Moment Screenshot
    /// </summary>
    /// <param name="isIgnoreUI">need ignore ui</param>
    public void SaveGameMomentScreenshot(bool isIgnoreUI = false)
    {
        // The capture runs at end of frame. gameMomentScreenshotFilePath is set only after the
        // coroutine runs, not when this method returns.
        StartCoroutine(CRSaveGameMomentScreenshot(isIgnoreUI));
    }
    /// <summary>
    /// Save Game Moment Screenshot
    /// </summary>
    /// <param name="isIgnoreUI">need ignore ui</param>
    private IEnumerator CRSaveGameMomentScreenshot(bool isIgnoreUI = false)
    {
        yield return new WaitForEndOfFrame();
        gameMomentScreenshotFilePath = SaveScreenShot(gameMomentScreenshotName, isIgnoreUI);
    }

    /// <summary>
    /// Writes fileName.png under persistentDataPath, replacing any earlier file with that name, and
    /// returns the full path. Must be called after rendering, as the end-of-frame coroutines do.
    /// </summary>
    public string SaveScreenShot(string fileName, bool isIgnoreUI = false)
    {
        var screenshotDir = Application.persistentDataPath;

        Texture2D screenshotTexture = null;

        // Renders only the main camera into a temporary screen-sized target and makes it active
        // for the capture, so UI not drawn by that camera is left out.
        if (isIgnoreUI)
        {
            var captureCamera = Camera.main.GetComponent<Camera>();
            var tempRenderTexture = new RenderTexture(Screen.width, Screen.height, 24);
            captureCamera.targetTexture = tempRenderTexture;
            RenderTexture.active = tempRenderTexture;
            captureCamera.Render();
            screenshotTexture = Sharing.CaptureScreenshot();
            // The active target and the camera's target are reset afterwards so later frames draw
            // to the screen again.
            RenderTexture.active = null;
            Destroy(tempRenderTexture);
            tempRenderTexture = null;
            captureCamera.targetTexture = null;
        }
        else
        {
            screenshotTexture = Sharing.CaptureScreenshot();
        }
               
        var bytes = screenshotTexture.EncodeToPNG();
        var filePath = System.IO.Path.Combine(screenshotDir, fileName + ".png");

        // write file
        FileUtil.WriteAllBytes(filePath, bytes);

        // The texture is no longer needed once encoded and written.
        Destroy(screenshotTexture);
        screenshotTexture = null;

        return filePath;
    }

    /// <summary>
    /// Shares a plain text.
    /// </summary>
    /// <param name="text">The text to share.</param>
    /// <param name="subject">Optional. Subject of the text. When passed to email sharing service, it becomes the subject of the email.</param>
    public void ShareText(string text, string subject = "")
    {
        Sharing.ShareText(text, subject);
    }
    /// <summary>
    /// Shares an URL.
    /// </summary>
    /// <param name="url">The URL to share.</param>
    /// <param name="subject">Optional. Subject of the URL. When passed to email sharing service, it becomes the subject of the email.</param>
    public void ShareURL(string url, string subject = "")
    {
        Sharing.ShareURL(url, subject);
    }

    /// <summary>
    /// Captures a screenshot and open share sheet to share it.
    /// </summary>
    public void OneStepSharing(string message, string subject = "")
    {
        // The capture waits for end of frame before the share sheet opens.
        StartCoroutine(CROneStepSharing(message,subject));
    }

    private IEnumerator CROneStepSharing(string message, string subject = "")
    {
        yield return new WaitForEndOfFrame();
        Sharing.ShareScreenshot(OneStepScreenshotName, message, subject);
    }
    #endregion
}
