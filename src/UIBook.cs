using UnityEngine;

/// <summary>
/// The book menu whose page buttons pick a game mode and play the book's level. Only one book is
/// active at a time; while it is busy its buttons ignore input. It updates the IManualUpdate
/// elements below it each frame.
/// </summary>
public class UIBook : MonoBehaviour
{
    public string LevelName;

    public static UIBook Instance { get; private set; }

    public static bool IsInstanceTurningOrDoingRoutine
    {
        get { return Instance != null && (Instance.IsTurning || Instance.DoingRoutine); }
    }

    public bool IsTurning { get; private set; }

    public bool DoingRoutine { get; private set; }

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        if (Instance == this)
            Instance = null;
    }

    private void Update()
    {
        foreach (IManualUpdate element in GetComponentsInChildren<IManualUpdate>(true))
            element.ManualUpdate();
    }

    /// <summary>
    /// Loads the book's level in the mode that was just made active; the book stays busy until it
    /// is unloaded with the scene.
    /// </summary>
    public void PlayLevel()
    {
        if (DoingRoutine || string.IsNullOrEmpty(LevelName))
            return;
        DoingRoutine = true;
        GameHook.Instance.LoadScene(LevelName, GameHook.LoadType.Start);
    }
}
