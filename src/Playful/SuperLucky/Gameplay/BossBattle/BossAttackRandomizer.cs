/*
 * Once, in Start, sets the animator integers EasyAttack, MedAttack and HardAttack to pattern
 * numbers chosen at random for three difficulty tiers. Each tier has a pattern count and a pool of
 * candidate numbers. With NoRepeats, a draw comes from the pool, which is refilled with 0 up to
 * the count minus one once it empties. Otherwise any number below the count can be chosen. Nothing
 * is set unless an animator is assigned and ShouldRandomizeAttacks is on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
  public class BossAttackRandomizer : MonoBehaviour
  {
    [SerializeField]
    public bool ShouldRandomizeAttacks;
    [SerializeField]
    public bool NoRepeats;
    [SerializeField]
    public Animator AttackAnimations;
    [SerializeField]
    public int EasyPatterns = 1;
    [SerializeField]
    public int MedPatterns = 1;
    [SerializeField]
    public int HardPatterns = 1;
    /// <summary>
    /// One pool per tier of pattern numbers still available under NoRepeats, built by
    /// PrepareIndexes.
    /// </summary>
    private List<int> _easyIndexes = new List<int>();
    private List<int> _medIndexes = new List<int>();
    private List<int> _hardIndexes = new List<int>();

    private void Start()
    {
      // The pools must be filled before the first draw reads them.
      this.PrepareIndexes(this.EasyPatterns, this._easyIndexes);
      this.PrepareIndexes(this.MedPatterns, this._medIndexes);
      this.PrepareIndexes(this.HardPatterns, this._hardIndexes);
      this.RandomizeEasyAnimation();
      this.RandomizeMedAnimation();
      this.RandomizeHardAnimation();
    }

    private void RandomizeEasyAnimation()
    {
      if (!((Object) this.AttackAnimations != (Object) null) || !this.ShouldRandomizeAttacks)
        return;
      if (this.NoRepeats)
      {
        int index = Random.Range(0, this._easyIndexes.Count);
        int pattern = this._easyIndexes[index];
        this._easyIndexes.Remove(index);
        if (this._easyIndexes.Count == 0)
          this.PrepareIndexes(this.EasyPatterns, this._easyIndexes);
        this.AttackAnimations.SetInteger("EasyAttack", pattern);
      }
      else
        this.AttackAnimations.SetInteger("EasyAttack", Random.Range(0, this.EasyPatterns));
    }

    private void RandomizeMedAnimation()
    {
      if (!((Object) this.AttackAnimations != (Object) null) || !this.ShouldRandomizeAttacks)
        return;
      if (this.NoRepeats)
      {
        int index = Random.Range(0, this._medIndexes.Count);
        int pattern = this._medIndexes[index];
        this._medIndexes.Remove(index);
        if (this._medIndexes.Count == 0)
          this.PrepareIndexes(this.MedPatterns, this._medIndexes);
        this.AttackAnimations.SetInteger("MedAttack", pattern);
      }
      else
        this.AttackAnimations.SetInteger("MedAttack", Random.Range(0, this.MedPatterns));
    }

    private void RandomizeHardAnimation()
    {
      if (!((Object) this.AttackAnimations != (Object) null) || !this.ShouldRandomizeAttacks)
        return;
      if (this.NoRepeats)
      {
        int index = Random.Range(0, this._hardIndexes.Count);
        int pattern = this._hardIndexes[index];
        this._hardIndexes.Remove(index);
        if (this._hardIndexes.Count == 0)
          this.PrepareIndexes(this.HardPatterns, this._hardIndexes);
        this.AttackAnimations.SetInteger("HardAttack", pattern);
      }
      else
        this.AttackAnimations.SetInteger("HardAttack", Random.Range(0, this.HardPatterns));
    }

    /// <summary>
    /// Appends 0 through numPatterns minus one without clearing the list; a count of 0 or less adds
    /// nothing. For 3, the list gains 0, 1 and 2.
    /// </summary>
    private void PrepareIndexes(int numPatterns, List<int> attackList)
    {
      for (int index = 0; index < numPatterns; ++index)
        attackList.Add(index);
    }
  }
}
