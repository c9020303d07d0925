using System.Collections.Generic;
using System.Reflection;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Npc.Modifiers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Events;
using UnityEngine;

namespace Tests.Npc
{
    // Plays the scene's part: objects with the serialized fields a scene or asset would hold.
    static class Scene
    {
        public static T Set<T>(T target, string field, object value) { return Fields.Set(target, field, value); }

        public static object Get(object target, string field) { return Fields.Get(target, field); }

        // Activates an object built with Object, its serialized fields first given what a scene holds in place of
        // null: empty strings, arrays and lists.
        public static GameObject Activate(GameObject go)
        {
            Fill(go);
            go.SetActive(true);
            return go;
        }

        // Gives the serialized fields of a prefab kept inactive what its asset holds in place of null.
        public static GameObject Fill(GameObject go)
        {
            Fields.FillNulls(go);
            return go;
        }

        // An inactive object, so that components get their fields before Awake and OnEnable, as in a loaded scene.
        public static GameObject Object(string name, Transform parent = null, Vector3 position = default(Vector3))
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = position;
            return go;
        }
    
        // What the engine tells a body that runs into a solid collider at a point.
        public static Collision Contact(Collider other, Vector3 point)
        {
            object contact = new ContactPoint();
            Set(contact, "_point", point);
            Set(contact, "_normal", Vector3.back);
            return (Collision)System.Activator.CreateInstance(typeof(Collision), BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { other, new[] { (ContactPoint)contact }, Vector3.zero }, null);
        }

        // The player as a level holds it: body, controller with its default motor, tail swipe and visual rig.
        public static PlayerController Player(Vector3 position = default(Vector3), System.Action<GameObject> fit = null)
        {
            var go = Object("Player", null, position);
            var player = LevelPlayer.Build(go);
            player.TailSwipeEnabled = true;
            if (fit != null) fit(go);
            Activate(go);
            return player;
        }

        // An enemy as its prefab holds it (inactive, for the caller to add its controller): body, visual rig, health and
        // the damage responses that take every damage type.
        public static NPCElement Enemy(string name, Vector3 position, int health)
        {
            var go = Object(name, null, position);
            go.AddComponent<LocalEvents>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<CapsuleCollider>();
            var npc = go.AddComponent<NPCElement>();
            var rig = new GameObject("Rig");
            rig.transform.SetParent(go.transform, false);
            rig.AddComponent<Animator>();
            go.AddComponent<NPCVisualElement>();
            var hp = go.AddComponent<CharacterHealth>();
            hp.MaxHealth = hp.CurrentHealth = health;
            go.AddComponent<NpcReduceHealthDamageResponse>().DamageMask = -1;
            go.AddComponent<NpcStunnedDamageResponse>().DamageMask = -1;
            return npc;
        }
    }
}
