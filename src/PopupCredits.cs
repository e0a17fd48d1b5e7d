using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Credits popup: builds labels from the "txt/credits" resource, then scrolls them upward while its
/// own music plays, restoring the previous music on close.
/// </summary>
public class PopupCredits : Popup
{
    // Unity scene variables
    public GameObject closeButton;
    public GameObject t1FieldPrefab;
    public GameObject t2FieldPrefab;
    public GameObject paragraphFieldPrefab;
    public GameObject labelsParent;
    public UITexture logo;
    public AudioClip creditsMusic;

    [Serializable]
    public class LogoConfig
    {
        public string countryCode;
        public string image;
    }

    public string defaultBackground = string.Empty;
    /// <summary>
    /// Matched against the upper-cased country code; with several entries for one code, the last
    /// one wins, and with no match defaultBackground is used.
    /// </summary>
    public List<LogoConfig> imagesByCountry = new List<LogoConfig>();

    private AudioClip oldClip;
    private bool textLoaded;

    public UIScrollView scroller;

    // Called when create an instance of this object
    protected override void Awake()
    {
        // Must call base Awake to init the popup
        base.Awake();

        // Fix close button anchor
        UIRoot UIRoot = GameObject.FindObjectOfType<UIRoot>();
        if(UIRoot != null)
        {
            // Gives the close button's anchor the UI root's "Camera" child; if either is missing
            // the anchor keeps its current camera.
            Transform cameraTransform = UIRoot.transform.FindChild("Camera");
            if(cameraTransform != null)
            {
                Camera cameraObject = cameraTransform.GetComponent<Camera>();
                UIAnchor closeButtonAncher = closeButton.GetComponent<UIAnchor>();
                if (closeButtonAncher != null)
                    closeButtonAncher.uiCamera = cameraObject;
            }
        }

        // Hide close button
        closeButton.SetActive(false);

        // Create scroller variables
        scroller = this.labelsParent.GetComponent<UIScrollView>();
    }

    // Called when user open popup and before popup animations
    protected override void Start()
    {
        // Call base
        base.Start();

        // Text is not loaded
        textLoaded = false;

        // Disable prefabs
        t1FieldPrefab.gameObject.SetActive(false);
        // Prefabs stay inactive so the templates themselves never show; LoadText reactivates them
        // only while it clones.
        t2FieldPrefab.gameObject.SetActive(false);
        paragraphFieldPrefab.gameObject.SetActive(false);

        // Launch text loading
        InstanceManager.Instance.StartCoroutine(LoadText());
    }

    // Called when pop up open its animation in done
    protected override void OnOpenAnimationDone()
    {
        // Show close button
        closeButton.SetActive(true);

        // Call base
        base.OnOpenAnimationDone();
    }

    // Text loading routine
    IEnumerator LoadText()
    {
        // Wait one frame
        yield return null;

        // Set prefabs active to get its dimensions
        t1FieldPrefab.gameObject.SetActive(true);
        // Active templates are needed so the t1 height read below and the clones' heights come out
        // measured.
        t2FieldPrefab.gameObject.SetActive(true);
        paragraphFieldPrefab.gameObject.SetActive(true);

        // Get text field
        TextAsset textField = Resources.Load("txt/credits") as TextAsset;

        // Blank-line spacing: 20 by default, or the t1 template label's height when it has a
        // UILabel.
        float offsetY = 20f;

        UILabel t1Label = t1FieldPrefab.GetComponent<UILabel>();
        if (t1Label != null)
            offsetY = t1Label.height;

        // Check text field
        if (textField != null)
        {
            // Get the 0 position the labels container
            Vector3 pos = Vector3.zero;

            // Get lines and count
            string[] lines = textField.text.Split('\n');
            // True between a "<p>" line and the next line containing "</p>"; lines in between are
            // added to one label.
            bool paragraph = false;
            string paragraphText = string.Empty;
            int linesCount = lines.Length;

            string currentLine = string.Empty;

            // Load logo
            if (logo != null)
            {
                // Get logo image
                string countryCode = PlatformUtils.Instance.GetCountryCode().ToUpper();
                string image = defaultBackground;
                foreach (LogoConfig logoConfig in imagesByCountry)
                {
                    if (logoConfig.countryCode == countryCode)
                        image = logoConfig.image;
                }
                // With no matching country and an empty defaultBackground this loads the
                // "Textures/UI/" folder path itself.
                logo.mainTexture = Resources.Load("Textures/UI/" + image) as Texture2D;
                pos = logo.transform.localPosition;
                // Labels start at the logo's centre minus half its height, i.e. its bottom edge
                // when the pivot is centred.
                pos.y -= (logo.height / 2f);
            }

            // Read lines
            for (int i = 0; i < linesCount; i++)
            {
                // Get line
                currentLine = lines[i];

                // Check if line is empty
                if (string.IsNullOrEmpty(currentLine) || currentLine.Contains(@"\n"))
                {
                    // Move position
                    pos.y -= offsetY;
                }
                else
                {
                    // Check if paragraph
                    if (!paragraph)
                    {
                        // Check line start
                        if (currentLine.Contains("<t1>"))
                        {
                            // Get text
                            string finalText = currentLine.Replace("<t1>", string.Empty);
                            finalText = finalText.Replace("</t1>", string.Empty);
                            // Split on '\n' leaves a trailing '\r' on CRLF files; only '\n' is
                            // stripped here.
                            finalText = finalText.Replace("\n", string.Empty);

                            // Create a new label
                            GameObject go = NGUITools.AddChild(labelsParent, t1FieldPrefab);
                            UILabel label = go.GetComponent<UILabel>();
                            label.text = finalText;
                            go.transform.localPosition = pos;

                            // Move position
                            pos.y -= label.height;
                        }
                        else if (currentLine.Contains("<t2>"))
                        {
                            // Get text
                            string finalText = currentLine.Replace("<t2>", string.Empty);
                            finalText = finalText.Replace("</t2>", string.Empty);
                            finalText = finalText.Replace("\n", string.Empty);

                            // Create a new label
                            GameObject go = NGUITools.AddChild(labelsParent, t2FieldPrefab);
                            UILabel label = go.GetComponent<UILabel>();
                            label.text = finalText;
                            go.transform.localPosition = pos;

                            // Move position
                            pos.y -= label.height;
                        }
                        else if (currentLine.Contains("<p>"))
                        {
                            // Activate paragraph mode
                            paragraph = true;
                            // Not followed by else: the same line also falls through to the
                            // paragraph block below, so text after "<p>" is kept.
                            paragraphText = string.Empty;
                        }
                    }
                }

                // Paragraph?
                if (paragraph)
                {
                    // Get text
                    string finalText = currentLine.Replace("<p>", string.Empty);
                    finalText = finalText.Replace("</p>", string.Empty);
                    // Every paragraph line gets a trailing newline, so the label's text ends with
                    // one extra line break.
                    paragraphText += finalText + "\n";

                    // Is end of paragraph?
                    if (currentLine.Contains("</p>"))
                    {
                        // Create a new label
                        if (finalText.Length >= 2)
                            finalText = finalText.Remove(finalText.Length - 2);
                        GameObject go = NGUITools.AddChild(labelsParent, paragraphFieldPrefab);
                        UILabel label = go.GetComponent<UILabel>();
                        label.text = paragraphText;
                        go.transform.localPosition = pos;

                        // Move position
                        pos.y -= label.height;

                        // Deactivate paragraph mode
                        paragraph = false;
                    }
                }
            }

            // Is loaded
            textLoaded = true;
        }

        // Disable prefabs
        t1FieldPrefab.gameObject.SetActive(false);
        t2FieldPrefab.gameObject.SetActive(false);
        paragraphFieldPrefab.gameObject.SetActive(false);

        // Start music
        InstanceManager.AudioManager.MuteSfx();
        // Saved so ExtendedClose can cross-fade back to the music playing before the credits.
        oldClip = InstanceManager.AudioManager.GetComponent<AudioSource>().clip;
        InstanceManager.AudioManager.MusicCrossFade(creditsMusic, 0.1f, true, false);
    }

    // Called when every frame is rendering
    protected override void Update()
    {
        // Check if text is loaded
        if (textLoaded)
        {
            // Call base
            base.Update();

            // Move up
            float movement = 0.225f;

            // Apply movement
            labelsParent.transform.Translate(Vector3.up * movement * Time.deltaTime);
        }
    }

    // Called when memory free
    public override void OnDestroy()
    {
        base.OnDestroy();

        // Free memory
        creditsMusic = null;
        oldClip = null;

        // Clean logo
        if (logo != null)
            logo.mainTexture = null;
    }

    // Called when close out of animation
    protected override void ExtendedClose()
    {
        // Stop music

        if (oldClip != null)
        {
            InstanceManager.AudioManager.MusicCrossFade(oldClip, 0.1f, true, false);
        }

        // Effects stay muted on close when sound is disabled in settings.
        if (InstanceManager.SettingsManager.IsSoundEnabled())
        {
            InstanceManager.AudioManager.UnMuteSfx();
        }
    }

    // NGUI events

    public void OnClose()
    {
        Close();
    }
}
