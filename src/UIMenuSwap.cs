/*
 * On click, unless the inherited _didTheThing is set, spawns ToCreateOnSwap at this position plus
 * SpawnOffset, then runs the base click.
 */
using UnityEngine;

public class UIMenuSwap : UIResumeOnClick { // Swaps menus
  public GameObject ToCreateOnSwap;
  public Vector3 SpawnOffset;
  protected override void OnClick() {
    if(_didTheThing) return;
    if(ToCreateOnSwap != null) {
      Object.Instantiate(ToCreateOnSwap, this.transform.position + this.SpawnOffset, this.transform.rotation);
    }
		base.OnClick();
  }
}
