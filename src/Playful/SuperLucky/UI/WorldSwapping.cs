/*
 * Shows a ring of region buttons around a pivot and lets the player turn it to pick a region.
 * Awake loads the region list and region infos, places each button on an arc, assigns its region
 * id, and wires two shared triggers: Open shows the ring at the configured index and Close hides
 * it. Update turns the ring one step for each left or right press, moving the selection highlight
 * and the caption. While the ring is open, a confirm press on an unlocked button closes it, sends
 * the ended trigger and asks that button to load its hub. The rotating flag, set by the rotation
 * coroutine, blocks new steps and confirm until a turn has finished.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.UnlockTracking;
using Playful.SuperLucky.Utilities;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using Playful.Unity.Events;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Playful.SuperLucky.Ui
{
	public class WorldSwapping : MonoBehaviour
    {

        /// <summary>
        /// Received through SharedTrigger.Listen in Awake; firing it calls Open.
        /// </summary>
        [SerializeField]
        [Tooltip("The trigger which is received to start the cutscene")]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        private string _startSequenceListener;

        /// <summary>
        /// Sent with this game object whenever Update closes the ring, on both confirm and back.
        /// </summary>
        [SerializeField]
        [Tooltip("The trigger which is sent when the book is closed has ended")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _sequenceEndedSender;

        /// <summary>
        /// Awake binds this trigger to Close, so firing it hides the ring.
        /// </summary>
        [SerializeField]
        [Tooltip("The trigger which is received to start the cutscene")]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        private string _endSequenceListener;

        [SerializeField]
        private GameObject[] _regionButtons;

        [SerializeField]
        private GameObject _regionButtonGroup;

        [SerializeField]
        private TextMeshPro _regionText;

        /// <summary>
        /// Degrees between neighbouring buttons along the arc, and also the step the ring group
        /// rotates for each change of selection.
        /// </summary>
        [SerializeField]
        private int _angleBetweenButtons = 17;

        /// <summary>
        /// Radius of the arc, in world units from the button group's position.
        /// </summary>
        [SerializeField]
        private int _distanceFromPivot = 7;

        private RegionSelectButton currentButton;

        private IWorldMapManager _worldMapManager;
        private Dictionary<string, RegionInfo> _regionDictionary;
        private UiOrganizeLevelButtons _levelLayout;
        private bool _swappingWorlds;

        private int _regionSize;

        public GameObject[] RegionButtons
        {
            get { return _regionButtons; }
            private set { _regionButtons = value; }
        }

        /// <summary>
        /// Must be a valid index into both _regionButtons and the loaded region list, since Awake
        /// indexes both with it.
        /// </summary>
        [Header("Index of the Region this Book should open up to")]
        public int _regionIndex;

        private RegionInfo _currentRegion;
        private RegionList _regionList;

        /// <summary>
        /// Converts an angle, measured clockwise from straight up, into an offset on the XY plane:
        /// sine gives x and cosine gives y. Example: 17 degrees at distance 7 gives about (2.05,
        /// 6.69), and 0 degrees gives (0, 7).
        /// </summary>
        private Vector3 GetPosition(float degrees, float dist)
        {
            float rad = degrees * Mathf.PI / 180.0f;

            return new Vector3(Mathf.Sin(rad) * dist, Mathf.Cos(rad) * dist);
        }

        /// <summary>
        /// Button i goes at angle _angleBetweenButtons × i, so with the defaults the buttons sit at
        /// 0, 17, 34 degrees and so on. The offset is added in world space, so the layout assumes
        /// the group is unrotated when this runs. Each button takes its region id from the region
        /// list entry with the same index, so the list needs at least as many entries as there are
        /// buttons.
        /// </summary>
        public void LayoutButtons()
        {
            for (int i = 0; i < _regionButtons.Length; i++)
            {
                Vector3 pos = GetPosition(_angleBetweenButtons * i, _distanceFromPivot);
                _regionButtons[i].transform.position = _regionButtonGroup.transform.position + pos;

                _regionDictionary.TryGetValue(_regionList.Regions[i], out RegionInfo outInfo);
                _regionButtons[i].GetComponent<RegionSelectButton>().RegionId = outInfo.Region;
            }
        }

        IEnumerator PauseInteraction()
        {
            yield return new WaitForSeconds(1);
            _swappingWorlds = false;
        }

        bool rotating = false;

        /// <summary>
        /// Slerps the group from its current rotation to an absolute Euler target over inTime
        /// seconds, snaps exactly to the target, then waits 0.05 s before clearing rotating.
        /// Rotating by +θ about z returns a button laid out at θ to the top. With inTime 0 the step
        /// is infinite, so the loop body runs once at t = 0, yields one frame, and the ring then
        /// snaps to the target.
        /// </summary>
        IEnumerator RotateToAngle(Vector3 byAngles, float inTime)
        {
            rotating = true;
            var fromAngle = _regionButtonGroup.transform.rotation;
            var toAngle = Quaternion.Euler(byAngles);
            for (var t = 0f; t < 1; t += Time.deltaTime / inTime)
            {
                _regionButtonGroup.transform.rotation = Quaternion.Slerp(fromAngle, toAngle, t);
                yield return null;
            }
            _regionButtonGroup.transform.rotation = toAngle;
            yield return new WaitForSeconds(0.05f);
            rotating = false;
        }

        private void Awake()
        {
            // Clear previous chapter checkpoint data
            CheckpointManager.Clear();

            Playful.Unity.Events.SharedTrigger.Listen(this, Open, _startSequenceListener);

            Playful.Unity.Events.SharedTrigger.Listen(this, Close, _endSequenceListener);

            // Resolved first because UpdateHub and the region lookup below both need it.
            _worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            _worldMapManager.UpdateHub(SceneManager.GetActiveScene().name);

            _regionDictionary = _worldMapManager.GetAllRegionInfos();

            // The order of this list maps each button index to a region, both in LayoutButtons and
            // in the initial region lookup.
            _regionList = UnityEngine.Resources.Load<RegionList>("Prefabs/LevelMeta/Worlds");
            _regionSize = _regionList.Regions.Length;
            currentButton = _regionButtons[_regionIndex].GetComponent<RegionSelectButton>();
            _regionText.text = currentButton.RegionName;
            // The caption stays hidden until Open shows it.
            _regionText.gameObject.SetActive(false);
            _regionDictionary.TryGetValue(_regionList.Regions[_regionIndex], out _currentRegion);
            // Runs last, after the dictionary and the region list are set.
            LayoutButtons();
        }

        public void Close()
        {
            CloseBook();
        }

        /// <summary>
        /// Clearing _open stops Update from acting on confirm or back until the next Open.
        /// </summary>
        private void CloseBook()
        {
            _regionButtonGroup.SetActive(false);
            _regionText.gameObject.SetActive(false);
            _open = false;
        }

        public void Open()
        {
            OpenToRegion(_regionIndex);
        }

        private int _currentRegionIndex;
        private bool _open;

        /// <summary>
        /// Uses a zero-time rotation, so the ring snaps to the target after one frame instead of
        /// animating.
        /// </summary>
        private void OpenToRegion(int regionIndex)
        {
            _currentRegionIndex = regionIndex;
            StartCoroutine(RotateToAngle(Vector3.forward * (_angleBetweenButtons * _currentRegionIndex), 0));
            currentButton = _regionButtons[_currentRegionIndex].GetComponent<RegionSelectButton>();
            _regionButtonGroup.SetActive(true);
            _regionText.text = currentButton.RegionName;
            _regionText.gameObject.SetActive(true);
            _open = true;
        }
        
        private void Update()
        {
            // Each step needs the index to stay inside bounds and no turn to be in progress. The
            // old button's Animator flag is cleared before the index moves, and the new button's
            // flag is set after.
            if (UIInputManager.Right.WasPressed && _currentRegionIndex < _regionButtons.Length - 1 && !rotating)
            {
                StopCoroutine("RotateToAngle");
                _regionButtons[_currentRegionIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", false);
                _currentRegionIndex += 1;
                StartCoroutine(RotateToAngle(Vector3.forward * (_angleBetweenButtons * _currentRegionIndex), 0.2f));
                currentButton = _regionButtons[_currentRegionIndex].GetComponent<RegionSelectButton>();
                _regionButtons[_currentRegionIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", true);
                _regionText.text = currentButton.RegionName;
            }
            if (UIInputManager.Left.WasPressed && _currentRegionIndex > 0 && !rotating)
            {
                StopCoroutine("RotateToAngle");
                _regionButtons[_currentRegionIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", false);
                _currentRegionIndex -= 1;
                // Vector3.back times a negative angle equals Vector3.forward times the positive
                // angle, so this targets the same absolute rotation as the right branch: index 2
                // with 17 degrees gives 34 degrees about z.
                StartCoroutine(RotateToAngle(Vector3.back * (-_angleBetweenButtons * _currentRegionIndex), 0.2f));
                currentButton = _regionButtons[_currentRegionIndex].GetComponent<RegionSelectButton>();
                _regionButtons[_currentRegionIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", true);
                _regionText.text = currentButton.RegionName;
            }

            // Confirm also needs the ring open, not turning, and the current button unlocked. The
            // ring is closed and the ended trigger sent before the hub load is requested.
            if (UIInputManager.Forward.WasPressed && !rotating && _open && currentButton.isUnlocked)
            {
                Close();
                Playful.Unity.Events.SharedTrigger.Send(_sequenceEndedSender, gameObject);
                currentButton.LoadRegionHubWorld();
            }

            // Back closes the ring without loading anything, and it works even mid-turn.
            if (UIInputManager.Back.WasPressed && _open)
            {
                Close();
                Playful.Unity.Events.SharedTrigger.Send(_sequenceEndedSender, gameObject);
            }
        }
    }
}
