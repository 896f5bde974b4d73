// Stand-in for the Unity engine: sound, textures, sprites, colliders, a falling body and the
// camera. Sound and drawing are not rebuilt: playing a sound prints the clip's name.
using System;

namespace UnityEngine {
    public class AudioClip : Object {
        public AudioClip(string name) { this.name = name; }
    }

    public static class AudioListener {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour {
        public float pitch = 1f;

        /// <summary>
        /// Plays no clip: this source keeps none and always reports (none), whereas Unity plays the
        /// clip assigned to the source.
        /// </summary>
        public void Play() { Played(null, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { Played(clip, volumeScale); }

        void Played(AudioClip c, float scale) {
            Console.WriteLine("[sound] " + (c is null ? "(none)" : c.name) + " volume " + AudioListener.volume * scale);
        }
    }

    public enum TextureFormat { ARGB32, RGBA32 }
    public enum TextureWrapMode { Clamp }

    public class Texture2D : Object {
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipmap = true) {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public TextureWrapMode wrapMode;
    }

    public enum SpriteAlignment { Center, TopLeft, TopCenter, TopRight, LeftCenter, RightCenter, BottomLeft, BottomCenter, BottomRight, Custom }

    /// <summary>A blank placeholder for art: a size and a pivot.</summary>
    public class Sprite : Object {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
            return new Sprite { rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Renderer : Component {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>The sprite's size in world units, scaled as the object is.</summary>
        public Bounds bounds {
            get {
                if (sprite is null) return new Bounds(transform.position, Vector3.zero);
                var s = Vector3.Scale(transform.lossyScale, new Vector3(sprite.rect.width, sprite.rect.height, 0) / sprite.pixelsPerUnit);
                var centre = new Vector3(sprite.rect.width / 2 - sprite.pivot.x, sprite.rect.height / 2 - sprite.pivot.y, 0) / sprite.pixelsPerUnit;
                return new Bounds(transform.TransformPoint(centre), new Vector3(Math.Abs(s.x), Math.Abs(s.y), 0));
            }
        }
    }

    public class Collider : Component {
        public bool enabled = true;
    }

    public class BoxCollider2D : Component {
        /// <summary>Fitted to the object's sprite when added: its centre seen from the pivot.</summary>
        public Vector2 offset {
            // Worked out from the current sprite on each read and not settable, whereas Unity's
            // offset can be set and keeps its value.
            get {
                var sr = GetComponent<SpriteRenderer>();
                if (sr is null || sr.sprite is null) return Vector2.zero;
                var s = sr.sprite;
                return new Vector2(s.rect.width / 2 - s.pivot.x, s.rect.height / 2 - s.pivot.y) / s.pixelsPerUnit;
            }
        }
    }

    /// <summary>Falls under gravity.</summary>
    public class Rigidbody : Component {
        Vector3 velocity;

        /// <summary>
        /// Gravity is a fixed -9.81, stepped once per frame with no collisions, whereas Unity uses
        /// Physics.gravity and a fixed timestep.
        /// </summary>
        internal override void EngineStep(float dt) {
            velocity += new Vector3(0, -9.81f, 0) * dt;
            transform.position += velocity * dt;
        }
    }

    public class Camera : Behaviour {
        public Color backgroundColor;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main {
            get {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera")) {
                    var c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
    }
}
