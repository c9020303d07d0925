using System;
using UnityEngine;
using TMPro;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Audio;
using Playful.Unity.Audio;

/// <summary>
/// Specialized button behavior which selects a profile, which sends a message to its target.
/// </summary>
public class UISelectProfileOnClick : UIButton
{
    /// <summary>
    /// Text which, when set, will display how many Paw-tokenss are collected by the selected profile.
    /// </summary>
    public TextMeshPro PawCountText;

    /// <summary>
    /// Text which, when set, will display how many Coins are collected by the selected profile.
    /// </summary>
    public TextMeshPro PresentCountText;

    /// <summary>
    /// Text which, when set, will display the name of this profile.
    /// </summary>
    public TextMeshPro ProfileText;

    /// <summary>
    /// Text which, when set, will display how much of the game this profile has completed.
    /// </summary>
    public TextMeshPro ProgressText;

    /// <summary>
    /// Show this when the player has not yet collected the intro drawing (meaning they are just starting out)
    /// </summary>
    public GameObject OpenContent;

    /// <summary>
    /// Show this when the player has collected the intro drawing (meaning they are past the beginning)
    /// </summary>
    public GameObject Content;

    /// <summary>
    /// Profile file which will be selected when user clicks on this button.
    /// </summary>
    public string ProfileFile;

    /// <summary>
    /// Name of the message to send to the parent container when we have selected a cofirmation.
    /// </summary>
    public string ProfileSelectedMessageName = "OnSaveProfileSelected";

    /// <summary>
    /// Display this text if the player has collected 99% or more of their profile.
    /// </summary>
    public string CompleteText = "100%!";

    /// <summary>
    /// The save file item which indicates that this profile has seen the intro.
    /// </summary>
    public string HasSeenIntroItem = "has_seen_intro";

    /// <summary>
    /// Our start-up logic. Only refresh this object as the game begins, not when it shows up.
    /// </summary>
    protected override void Start()
    {
        // Refresh runs only here, so a save changed while this button exists is not shown until
        // the object starts again.
        base.Start();
        Refresh();
    }

    /// <summary>
    /// The final message is sent when we are clicked.
    /// </summary>
    protected override void OnClick()
    {
        // An empty profile name does nothing, not even the base click handling.
        if (String.IsNullOrEmpty(ProfileFile))
        {
            return;
        }

        base.OnClick ();

        // The chosen profile is stored and marked dirty before the container is told, so a
        // receiver already sees the new profile.
        PersistentSettings.Instance.CurrentSaveProfile = ProfileFile;
        PersistentSettings.Instance.SetDirty();
        // Tutorial event data from the previous profile is cleared so it does not carry over.
        StaticData.Clear<TutorialEvents>();

        // Last thing to do is tell our container that we have been activated...
        SendMessageUpwards(ProfileSelectedMessageName);
    }

    /// <summary>
    /// Load the save file and update the progress text accordingly
    /// </summary>
    void Refresh()
    {
        var saveFile = GameDB.LoadJSONRecord<SaveFile>(ProfileFile);
        // A missing or unreadable save leaves both content objects in their scene state.
        if (saveFile == null)
        {
            Debug.LogErrorFormat("Failed to load save file for \"{0}\"!", ProfileFile);
            return;
        }

        bool hasSeenIntro = saveFile.HasCollectedItem(HasSeenIntroItem);
        if (OpenContent != null)
        {
            OpenContent.SetActive(!hasSeenIntro);
        }
        
        if (Content != null)
        {
            Content.SetActive(hasSeenIntro);
        }

        // Counts and progress are only filled in once the intro item is collected.
        if (!hasSeenIntro)
        {
            return;
        }

        var playerKeys = saveFile.CalculateTotalKeys(true);
        var playerPresents = saveFile.CalculateTotalPresents();
        var maxKeys = saveFile.CalculateMaximumKeys();
        var maxPresents = saveFile.CalculateMaximumPresents();
        var playerItemTotal = playerKeys + playerPresents;
        var maxItemTotal = maxKeys + maxPresents;

        // A profile with no possible items divides zero by zero, but the branch below then shows
        // CompleteText because 0 is not less than 0.
        float itemPercentComplete = ((float)playerItemTotal) / ((float)maxItemTotal);
        if (ProgressText != null)
        {
            if(playerItemTotal < maxItemTotal)
            {
                // Capping at 99 keeps a rounded 99.6% from reading as 100 while items remain; 199
                // of 200 shows 99%, not 100%.
                ProgressText.text = String.Format("{0}%", Mathf.Min(Mathf.RoundToInt(itemPercentComplete * 100f), 99));
            }
            else
            {
                ProgressText.text = CompleteText;
            }
        }
        
        if (PawCountText != null)
        {
            PawCountText.text = String.Format("{0}/{1}", playerKeys, maxKeys);
        }

        if (PresentCountText != null)
        {
            PresentCountText.text = String.Format("{0}/{1}", playerPresents, maxPresents);
        }
    }
}
