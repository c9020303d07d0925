using UnityEngine;

namespace Playful.SuperLucky.Ui
{
	public class UiSuperBookPage : MonoBehaviour
	{
		// Use this for initialization
		private void Start()
		{

		}

		// Update is called once per frame
		private void Update()
		{

		}

	}
}
