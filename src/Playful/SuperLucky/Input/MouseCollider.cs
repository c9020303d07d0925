/*
 * Turns a UI object into a mouse target. At Start it adds a BoxCollider and a
 * MouseCollisionHandler to each text, mesh and image under it, and keeps the largest box as
 * Collider. Unity mouse events on those child boxes come back through the OnChild methods, and the
 * object's own events arrive through OnMouseEnter, OnMouseExit and OnMouseOver. Both paths forward
 * enter and exit to one IMouseClickable receiver and turn a left press while hovering into
 * OnClicked. When the object sits under a Mask, Update enables Collider only while its box lies
 * fully inside the mask's rectangle.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Input
{
	public class MouseCollider : MonoBehaviour
	{
		/// <summary>
		/// Largest of the boxes added at Start, by the measure used in the AddMouseCollision
		/// methods; it is the box whose visibility Update tests.
		/// </summary>
		public BoxCollider         Collider { get; private set; }
		
		private IMouseClickable    _clickReceiver;
		private Mask               _scrollMask;
		/// <summary>
		/// Frame of the last OnClicked, so one press seen by several boxes in the same frame sends
		/// a single click.
		/// </summary>
		private int                _onClickSentLastFrame = -1;

		/// <summary>
		/// Takes the first IMouseClickable the helper returns under receiverObj; a null object, or
		/// one with none, leaves the current receiver unchanged.
		/// </summary>
		public void SetClickReceiver(GameObject receiverObj)
		{
			if (receiverObj == null)
				return;

			List<IMouseClickable> clickables = HelperFunctions.GetInterfacesInChildren<IMouseClickable>(receiverObj);
			if (clickables != null && clickables.Count > 0)
				_clickReceiver = clickables[0];
		}

		public void OnChildMouseEnter(GameObject go)
		{
			if (_clickReceiver != null)
				_clickReceiver.OnMouseEntered(go);
		}

		public void OnChildMouseExit(GameObject go)
		{
			if (_clickReceiver != null)
				_clickReceiver.OnMouseExited(go);
		}

		public void OnChildMouseOver()
		{
			if (UIInputManager.MouseClickLeft.WasPressed)
				TryTriggerOnClicked();
		}

		public void OnMouseEnter()
		{
			if (_clickReceiver != null)
				_clickReceiver.OnMouseEntered(gameObject);
		}

		public void OnMouseExit()
		{
			if (_clickReceiver != null)
				_clickReceiver.OnMouseExited(gameObject);
		}

		public void OnMouseOver()
		{
			if (UIInputManager.MouseClickLeft.WasPressed)
				TryTriggerOnClicked();
		}
		
		/// <summary>
		/// A click needs at least two frames since the last one: sent at frame 10, presses at
		/// frames 10 and 11 are ignored and frame 12 may send again.
		/// </summary>
		private void TryTriggerOnClicked()
		{
			if (_clickReceiver != null && Time.frameCount - _onClickSentLastFrame > 1)
			{
				_onClickSentLastFrame = Time.frameCount;
				_clickReceiver.OnClicked(UnityEngine.Input.mousePosition);
			}
		}
		
		private void Start()
		{
			InitializeBoxColliders();
			// Mask found by searching upwards from this object; when it is null there is no
			// clipping and Update leaves the collider alone.
			_scrollMask = HelperFunctions.FindComponentUpwards<Mask>(gameObject);
			
			//If we didnt find anything, we will be the click receiver (we want to be setup in awake but get awake race issues)
			if (_clickReceiver == null)
				SetClickReceiver(gameObject);
		}

		private void Update()
		{
			if (_scrollMask != null)
				Collider.enabled = IsVisible();
		}

		/// <summary>
		/// Projects the world-space min and max corners of Collider to the screen and requires both
		/// to be inside the mask rect; with no UI camera the object counts as visible.
		/// </summary>
		private bool IsVisible()
		{
			RectTransform rt     = _scrollMask.rectTransform;
			UnityEngine.Camera camera = Camera.UICamera.Instance != null ? Camera.UICamera.Instance.Camera : null;

			if (camera != null)
			{
				Bounds  worldSpaceBounds = Collider.bounds;

				Vector2 screen_min       = camera.WorldToScreenPoint( worldSpaceBounds.min);
				Vector2 screen_max       = camera.WorldToScreenPoint( worldSpaceBounds.max);

				return (RectTransformUtility.RectangleContainsScreenPoint(rt, screen_min, camera) &&
						RectTransformUtility.RectangleContainsScreenPoint(rt, screen_max, camera));
			}

			return true;
		}

		private void InitializeBoxColliders()
		{
			// A slider gets one box, on its MouseClickable mesh; anything else gets one on every
			// text, mesh filter and image in its children, this object included.
			UISlider uiSlider = gameObject.GetComponent<UISlider>();
			if (uiSlider != null)
			{
				float largestCollider = 0f;
				MeshFilter meshFilter = uiSlider.MouseClickable.GetComponent<MeshFilter>();
				AddMouseCollision(meshFilter, ref largestCollider);
			}
			else{
				// Starts at 0, so only a box with a nonzero measure can become Collider.
				float largestCollider = 0f;
				TMP_Text[] texts = gameObject.GetComponentsInChildren<TMP_Text>();
				MeshFilter[] meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
				Image[] images = gameObject.GetComponentsInChildren<Image>();

				foreach (var text in texts)
				{
					AddMouseCollision(text, ref largestCollider);
				}

				foreach (var meshFilter in meshFilters)
				{
					AddMouseCollision(meshFilter, ref largestCollider);
				}

				foreach (var image in images)
				{
					AddMouseCollision(image, ref largestCollider);
				}
			}
		}

		/// <summary>
		/// Sizes the box to the mesh's local bounds, then measures it by the squared length of the
		/// size vector transformed as a point into world space; the largest measure so far wins
		/// Collider.
		/// </summary>
		private void AddMouseCollision(MeshFilter meshFilter, ref float largestCollider)
		{
			BoxCollider boxCollider = meshFilter.gameObject.AddComponent<BoxCollider>();
			meshFilter.gameObject.AddComponent<MouseCollisionHandler>().ParentCollider = this;
			
			boxCollider.size = meshFilter.mesh.bounds.size;
			boxCollider.center = meshFilter.mesh.bounds.center;

			float sqrSize = meshFilter.transform.TransformPoint(boxCollider.size).sqrMagnitude;

			if (sqrSize > largestCollider)
			{
				Collider = boxCollider;
				largestCollider = sqrSize;
			}
		}

		private void AddMouseCollision(TMP_Text text, ref float largestCollider)
		{
			BoxCollider boxCollider = text.gameObject.AddComponent<BoxCollider>();
			text.gameObject.AddComponent<MouseCollisionHandler>().ParentCollider = this;
			
			// rect is 2D, so the box for a text or image gets zero depth and a z center of 0.
			boxCollider.size = text.rectTransform.rect.size;
			boxCollider.center = text.rectTransform.rect.center;

			float sqrSize = text.transform.TransformPoint(boxCollider.size).sqrMagnitude;

			if (sqrSize > largestCollider)
			{
				Collider = boxCollider;
				largestCollider = sqrSize;
			}
		}

		private void AddMouseCollision(Image image, ref float largestCollider)
		{
			BoxCollider boxCollider = image.gameObject.AddComponent<BoxCollider>();
			image.gameObject.AddComponent<MouseCollisionHandler>().ParentCollider = this;
			
			boxCollider.size = image.rectTransform.rect.size;
			boxCollider.center = image.rectTransform.rect.center;

			float sqrSize = image.transform.TransformPoint(boxCollider.size).sqrMagnitude;

			if (sqrSize > largestCollider)
			{
				Collider = boxCollider;
				largestCollider = sqrSize;
			}
		}
	}
}
