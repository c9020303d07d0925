/*
 * Drives an art gallery screen with a tile board and a full-screen viewer, using selection of this
 * object to switch between them. Start spawns one tile per art piece, showing the locked texture
 * for locked pieces, and makes the first tile the initial selection. Clicking an unlocked tile
 * shows its texture full screen, remembers the selected tile and selects this object, whose
 * OnSelect hides the board. Losing that selection calls OnDeselect, which shows the board again.
 * Cancel returns to the remembered tile from the viewer, or to the hub from the board.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
    public class UiArtGallery : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler
    {
        [System.Serializable]
        public class ArtPiece
        {
            public UnityEngine.Texture Texture;
            public bool Locked;
        }

        /// <summary>
        /// Assigned in Awake, so the most recently awakened gallery is the one referenced.
        /// </summary>
        public static UiArtGallery Instance;
        [SerializeField] private List<ArtPiece> _artPieces = new List<ArtPiece>();
        [SerializeField] private UnityEngine.Texture _lockedTexture;
        [SerializeField] private UnityEngine.UI.RawImage _fullScreenImage;
        [SerializeField] private GameObject _fullScreenImageContainer;
        [SerializeField] private GameObject _tileBoardContainer;
        [SerializeField] private GameObject _tilePrefab;

        private InControl.InControlInputModule    _inputModule;
        private UnityEngine.EventSystems.EventSystem _eventSystem;

        private GameObject _tileSelection;

        public void OnCancel(BaseEventData eventData)
        {
            if (_fullScreenImageContainer.activeSelf)
            {
                // Reselecting the remembered tile deselects this object, and OnDeselect then
                // brings the board back.
                _eventSystem.SetSelectedGameObject(_tileSelection);
            }
            else
            {
                ReturnToHub();
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            DisplayTileBoard();
        }

        public void OnSelect(BaseEventData eventData)
        {
            _fullScreenImageContainer.SetActive(true);
            _tileBoardContainer.SetActive(false);
        }

        public void OnTileClicked(UiImageTile tile, bool selected)
        {
            // Pieces are matched by texture, so a tile showing the locked texture matches a piece
            // only if a piece uses that same texture. Otherwise the click does nothing.
            var artPiece = _artPieces.Find((x) => { return x.Texture == tile.ContentImage.texture; });
            if(artPiece != null && !artPiece.Locked)
            {
                _fullScreenImage.texture = tile.ContentImage.texture;

                _tileSelection = _eventSystem.currentSelectedGameObject;
                _eventSystem.SetSelectedGameObject(this.gameObject);
            }
        }

        public void DisplayTileBoard()
        {
            _fullScreenImageContainer.SetActive(false);
            _tileBoardContainer.SetActive(true);
        }

        public void ReturnToHub()
        {
            GameHook.Instance.LoadMetamap(false);
        }

        /// <summary>
        /// The input module and event system are looked up on this same GameObject.
        /// </summary>
        void Awake()
        {
            Instance      = this;
            _inputModule  = GetComponent<InControl.InControlInputModule>();
            _eventSystem  = GetComponent<UnityEngine.EventSystems.EventSystem>();
        }

        void Start()
        {
            // This object stays the initial selection only when there are no art pieces; otherwise
            // the first tile replaces it.
            _eventSystem.firstSelectedGameObject = gameObject;

            for (var i = 0; i < _artPieces.Count; i++)
            {
                var tileGameObject = GameObject.Instantiate(_tilePrefab);
                // Assigning parent keeps the world transform, so scale and local depth are reset
                // afterwards, with z set to 0.1.
                tileGameObject.transform.parent = _tileBoardContainer.transform;
                tileGameObject.transform.localScale = Vector3.one;
                tileGameObject.transform.localPosition = new Vector3(tileGameObject.transform.localPosition.x, tileGameObject.transform.localPosition.y, 0.1f);

                var tile = tileGameObject.GetComponent<UiImageTile>();

                if (_artPieces[i].Locked)
                {
                    tile.ContentImage.texture = _lockedTexture;
                }
                else
                {
                    tile.ContentImage.texture = _artPieces[i].Texture;
                }

                // Every tile reports clicks back to OnTileClicked.
                tile.OnClickCallback = OnTileClicked;
                tileGameObject.SetActive(true);

                if (i == 0)
                {
                    _eventSystem.firstSelectedGameObject = tileGameObject;
                }
            }
        }
    }
}
