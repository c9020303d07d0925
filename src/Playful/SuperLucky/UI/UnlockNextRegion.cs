/*
 * Unlocks a configured region in the record manager at the moment chosen by _startType: in Start,
 * on every OnEnable, or when a named shared trigger fires.
 */
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using UnityEngine;
using Playful.SuperLucky.Records;

namespace Playful.SuperLucky.Ui
{
  public class UnlockNextRegion : MonoBehaviour
  {
    [SerializeField] private SuperLuckyRecordManager.Region regionToUnlock;

    private enum StartType
    {
      Start,
      Enable,
      Trigger,
    };

    [SerializeField] private StartType _startType = StartType.Start;

    [SerializeField, SharedTrigger(VisualLinkType.Trigger)] string _triggerToListenFor;

    private static void UnlockRegion(SuperLuckyRecordManager.Region region)
    {
      SuperLuckyRecordManager.Instance.UnlockRegion(region);
    }

    private void Start()
    {
      // The listener is registered for every start type, and OnTriggerActivated ignores the
      // trigger unless the type is Trigger and a trigger name is set.
      SharedTrigger.Listen(this, OnTriggerActivated, _triggerToListenFor);

      if (_startType == StartType.Start)
      {
        UnlockRegion(regionToUnlock);
      }
    }

    private void OnEnable()
    {
      // OnEnable runs before Start and again on each re-enable, so the Enable type can unlock more
      // than once.
      if (_startType == StartType.Enable)
      {
        UnlockRegion(regionToUnlock);
      }
    }

    private void OnTriggerActivated()
    {
      if (!string.IsNullOrEmpty(_triggerToListenFor) &&
          _startType == StartType.Trigger)
      {
        UnlockRegion(regionToUnlock);
      }
    }
  }
}
