/*
 * Runs a level-crafting menu: rows of tiles let the player pick platform and hazard sockets, and
 * crafting stores the picks in persisted generation data and then reloads the level-generation
 * scene. Start waits until the camera motor is ready, loads the sockets, and splits the platform
 * sets into sockets that are always used and sockets shown as tiles. It then builds the rows and
 * only afterward turns on the UI camera. Tile clicks toggle a tile's content image in the platform
 * and hazard rows, and OnCraftButtonClicked reads each tile's ClickSelected flag to build the
 * socket filter list. Cancel returns to the hub.
 */
using InControl;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.LevelGeneration;
using Playful.Unity.Debug;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
    public class UiLevelCrafting : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler
    {
        /// <summary>
        /// Set in Awake to the most recently awakened instance.
        /// </summary>
        public static UiLevelCrafting Instance;

        /// <summary>
        /// Folder passed to SocketLookup.LoadSockets in Start.
        /// </summary>
        [SerializeField]
        private string _cardFolder = "LevelGeneration/Sockets";
        [SerializeField]
        private UnityEngine.Camera _uiCamera;
        [SerializeField]
        private GameObject _rowSelectWorld;
        [SerializeField]
        private GameObject _rowSelectPlatforms;
        [SerializeField]
        private GameObject _rowSelectHazards;
        [SerializeField]
        private GameObject _rowSelectExtras;
        [SerializeField]
        private Button _craftButton;
        [SerializeField]
        private GameObject _tilePrefab;

        [SerializeField]
        private List<string> _platformCategories = new List<string>();
        [SerializeField]
        private List<string> _encounterCategories = new List<string>();
        /// <summary>
        /// Socket type IDs whose platform sockets always go into the filter list instead of being
        /// offered as tiles.
        /// </summary>
        [SerializeField]
        private List<string> _socketTypesToAlwaysUse = new List<string>();

        private InControlInputModule _inputModule;
        private EventSystem _eventSystem;
        private SocketLookup _socketLookup;
        private UiImageTile _worldSelection;
        private UiImageTile _platformSelection;
        private UiImageTile _hazardSelection;
        private UiImageTile _extraSelection;
        /// <summary>
        /// Tiles in row order, each paired with the socket name that is written to the filter list
        /// when the tile is selected.
        /// </summary>
        private List<Tile> _platformTiles = new List<Tile>();
        private List<Tile> _hazardTiles = new List<Tile>();
        /// <summary>
        /// Names of always-used sockets, filled in Start and written first into every crafted
        /// filter list.
        /// </summary>
        private List<string> _socketsToAlwaysUse = new List<string>();

        public void OnCancel(BaseEventData eventData)
        {
            ReturnToHub();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            
        }

        public void OnSelect(BaseEventData eventData)
        {
            
        }

        public void ReturnToHub()
        {
            GameHook.Instance.LoadMetamap(false);
        }

        /// <summary>
        /// Only platform and hazard tiles show their content image when selected. The world and
        /// extras tiles keep theirs on from Start.
        /// </summary>
        void OnTileClicked(UiImageTile tile, bool selected)
        {
            if ((_rowSelectPlatforms.transform == tile.transform.parent) 
                || (_rowSelectHazards.transform == tile.transform.parent))
            {
                tile.ContentImage.enabled = selected;
            }
        }

        public void OnCraftButtonClicked()
        {
            DeckBasedLevelGenerator.PersistedGenerationData generationData = StaticData.Get<DeckBasedLevelGenerator.PersistedGenerationData>();
            // A new list replaces any earlier filter, so each craft uses only the current
            // selections.
            generationData.SocketFilterList = new List<string>();

            // Add selections to the options...
            // sockets that are always used...
            generationData.SocketFilterList.AddRange(_socketsToAlwaysUse);

            // platforms...
            for (int i = 0; i < _platformTiles.Count; i++)
            {
                if (_platformTiles[i].ImageTile.ClickSelected)
                {
                    generationData.SocketFilterList.Add(_platformTiles[i].SocketName);
                }
            }

            // hazards...
            for(int i = 0; i < _hazardTiles.Count; i++)
            {
                if (_hazardTiles[i].ImageTile.ClickSelected)
                {
                    generationData.SocketFilterList.Add(_hazardTiles[i].SocketName);
                }
            }

            // extras...(its just a random seed)
            generationData.Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            // The seed above uses the int overload of Random.Range, whose upper bound is
            // exclusive, so it spans int.MinValue to int.MaxValue - 1.
            generationData.SeedWasSelected = true;

            GameHook.Instance.LoadScene("DeckLevelGenerationTest", GameHook.LoadType.Reload);
        }

        private void Awake()
        {
            // Runs before Start, so Instance and the event system are set while Start is still
            // waiting for the camera.
            Instance = this;
            _inputModule = GetComponent<InControlInputModule>();
            _eventSystem = GetComponent<EventSystem>();
        }

        /// <summary>
        /// Runs as a coroutine, checking once per frame and continuing only once CameraMotor exists
        /// and reports ReadyToGo.
        /// </summary>
        private IEnumerator Start()
        {
            // we will need the camera to be ready to project UI (ready to go)
            while (CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo)
            {
                yield return null;
            }

            if (_socketLookup == null)
            {
                _socketLookup = this.EnsureComponent<SocketLookup>();
            }
            _socketLookup.LoadSockets(_cardFolder);

            // Platform sets come from the sockets' Platforms and hazard sets from their
            // PlacementItems, each limited to the configured categories.
            Lottery<DeckBasedLevelGenerator.SetInfo> platformSetInfo = _socketLookup.GetSetInfoLotteryForCategories(_platformCategories, (socket) => socket.Platforms);
            Lottery<DeckBasedLevelGenerator.SetInfo> encounterSetInfo = _socketLookup.GetSetInfoLotteryForCategories(_encounterCategories, (socket) => socket.PlacementItems);

            // Starts empty and receives only the platform sets not marked always-used, with their
            // original ticket counts.
            Lottery<DeckBasedLevelGenerator.SetInfo> platformSetInfoFiltered = new Lottery<DeckBasedLevelGenerator.SetInfo>(new DeckBasedLevelGenerator.SetInfo[0]);

            // remove platforms on entry platform "types" from the list of platforms and preload the _socketsToAlwaysUse with those names.
            foreach (var scoredWeight in platformSetInfo.EachItem)
            {
                // A set whose socket type is listed is recorded by socket name and gets no tile.
                if (_socketTypesToAlwaysUse.Contains(scoredWeight.Value.Socket.TypeID))
                {
                    _socketsToAlwaysUse.Add(scoredWeight.Value.Socket.name);
                }
                else
                {
                    platformSetInfoFiltered.Add(scoredWeight.Value, scoredWeight.Tickets);
                }
            }

            // The world and extras rows each get one fixed tile, while the platform and hazard
            // rows get one tile per set.
            _worldSelection = AddImageTile(_rowSelectWorld, _tilePrefab, "World");
            _platformSelection = PopulateRow(_platformTiles, _rowSelectPlatforms, platformSetInfoFiltered, _tilePrefab);
            _hazardSelection = PopulateRow(_hazardTiles, _rowSelectHazards, encounterSetInfo, _tilePrefab);
            _extraSelection = AddImageTile(_rowSelectExtras, _tilePrefab, "Misc");

            _worldSelection.ContentImage.enabled = true;
            _extraSelection.ContentImage.enabled = true;

            // Navigation starts on the world tile.
            _eventSystem.firstSelectedGameObject = _worldSelection.gameObject;

            _uiCamera.gameObject.SetActive(true); // don't activate until all the UiStuff is up
        }

        /// <summary>
        /// Adds one tile per lottery item to the row and to tileList, labelled with the socket's
        /// object name. Returns the first tile, or null when the lottery is null or empty.
        /// </summary>
        private UiImageTile PopulateRow(List<Tile> tileList, GameObject rowContainer, Lottery<DeckBasedLevelGenerator.SetInfo> itemLottery, GameObject tilePrefab)
        {
            if (itemLottery == null)
            {
                return null;
            }

            UiImageTile firstTile = null;

            foreach (var scoredWeight in itemLottery.EachItem)
            {
                Tile tile = new Tile();
                tile.SocketName = scoredWeight.Value.Socket.gameObject.name;
                tile.ImageTile = AddImageTile(rowContainer, tilePrefab, scoredWeight.Value.Socket.gameObject.name);

                if (firstTile == null)
                {
                    firstTile = tile.ImageTile;
                }
                tileList.Add(tile);
            }
            return firstTile;
        }

        private UiImageTile AddImageTile(GameObject container, GameObject tilePrefab, string name)
        {
            GameObject tileGO = GameObject.Instantiate(_tilePrefab);
            tileGO.transform.parent = container.transform;
            // Setting transform.parent keeps the world scale, so the local scale is reset to one
            // afterward.
            tileGO.transform.localScale = Vector3.one;
            tileGO.transform.localPosition = new Vector3(tileGO.transform.localPosition.x, tileGO.transform.localPosition.y, 0.001f);

            // The label is optional; a prefab without a TMP_Text child just shows no name.
            TMPro.TMP_Text text = tileGO.GetComponentInChildren<TMPro.TMP_Text>();
            if (text != null)
            {
                text.text = name;
            }

            UiImageTile imageTile = tileGO.GetComponent<UiImageTile>();
            // Every tile created here reports its clicks to OnTileClicked.
            imageTile.OnClickCallback = OnTileClicked;
            tileGO.SetActive(true);
            return imageTile;
        }

        /// <summary>
        /// Pairs a row tile with the socket name added to the filter list when that tile is
        /// selected.
        /// </summary>
        private class Tile
        {
            public UiImageTile ImageTile;
            public string SocketName;
        }
    }
}
