using UnityEngine;

namespace Playful.SuperLucky.Ui
{
	public class UiSuperBook : MonoBehaviour
	{
		[SerializeField] private Animator _animator = null;

		// Use this for initialization
		private void Start()
		{
			// Falls back to the first Animator found on this object or its children.
			if (_animator == null)
			{
				_animator = GetComponentInChildren<Animator>();
			}
		}

		// Update is called once per frame
		private void Update()
		{

		}

		
	}
}
