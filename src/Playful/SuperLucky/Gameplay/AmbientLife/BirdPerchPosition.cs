/*
 * Marks a spot where ambient birds can land and keeps a static registry of the enabled perches,
 * which birds scan by index when they start. Each perch counts the birds that have chosen it so
 * that a cap can be enforced. It also hands out random landing points within its radius, dropped
 * onto whatever surface lies below.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.AmbientLife
{
  public class BirdPerchPosition : MonoBehaviour
  {
    public const float MaxTraceDistance = 4f;
    /// <summary>
    /// OnEnable and OnDisable add and remove entries, so the list holds only perches that are
    /// currently enabled.
    /// </summary>
    private static List<BirdPerchPosition> _allPerches = new List<BirdPerchPosition>();
    /// <summary>
    /// Zero means the mask has not been built yet; GetPosition builds it on first use.
    /// </summary>
    private static int _traceLayer = 0;
    public int MaxBirds = 0;
    public float Radius = 1f;
    public bool UseAnyRotation = true;
    private List<PathBird> _birds = new List<PathBird>();

    public static int PerchCount => _allPerches.Count;

    public static BirdPerchPosition GetPerch(int index) => _allPerches[index];

    /// <summary>
    /// A MaxBirds of zero or less means there is no limit.
    /// </summary>
    public bool CanAcceptBirds => this.MaxBirds <= 0 || this._birds.Count < this.MaxBirds;

    public void AddBird(PathBird bird)
    {
      if (this._birds.Contains(bird))
        return;
      this._birds.Add(bird);
    }

    public void RemoveBird(PathBird bird) => this._birds.Remove(bird);

    public void GetPosition(out Vector3 pos, out Quaternion rotation)
    {
      if (_traceLayer == 0)
      {
        _traceLayer = int.MaxValue;
        _traceLayer &= ~(1 << LayerMask.NameToLayer("Ignore Raycast"));
      }
      // Multiplying insideUnitCircle by Random.value keeps the point within Radius but clusters
      // picks toward the centre.
      Vector2 offset = Random.insideUnitCircle * Random.value * this.Radius;
      Vector3 position = this.transform.position + new Vector3(offset.x, 0.0f, offset.y);
      RaycastHit hitInfo;
      // Snaps the point to a surface up to 4 units below; with no hit, the point stays at the
      // perch's own height.
      if (UnityEngine.Physics.Raycast(position, Vector3.down, out hitInfo, MaxTraceDistance, _traceLayer))
        position = hitInfo.point;
      pos = position;
      if (this.UseAnyRotation)
        rotation = Quaternion.AngleAxis(Random.value * 360f, Vector3.up);
      else
        rotation = this.transform.rotation;
    }

    private void OnEnable() => _allPerches.Add(this);

    private void OnDisable() => _allPerches.Remove(this);

    private void OnDrawGizmos()
    {
      HelperFunctions.DrawGizmoWireCircle(this.transform.position, this.Radius);
      Gizmos.DrawSphere(this.transform.position + Vector3.down * (0.1f * 2f), 0.1f);
    }
  }
}
