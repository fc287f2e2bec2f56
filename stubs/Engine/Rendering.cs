// Stand-in for the engine's rendering: materials, renderers, trails, particle systems, textures and
// sprites hold state only; nothing is drawn. Particle systems stop after their duration and send
// OnParticleSystemStopped.
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Material(Material source) { name = source.name; color = source.color; }
        public Material(string name, Color color) { this.name = name; this.color = color; }
    }

    public class Renderer : Component
    {
        Material current;
        bool ownCopy;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return current; } set { current = value; ownCopy = false; } }

        /// <summary>The renderer's own copy of its material, made on first use after a material is
        /// assigned, as the engine gives it.</summary>
        public Material material
        {
            get
            {
                if (!ownCopy && current != null)
                {
                    // Unity names the copy that renderer.material makes after its source with "
                    // (Instance)" added. This stub keeps the name unchanged, so a material's name
                    // still reads as it was set, for example "blue light".
                    current = new Material(current);
                    ownCopy = true;
                }
                return current;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float widthMultiplier { get; set; } = 1;
    }

    public class ParticleSystem : Component
    {
        bool playing, wasActive;
        float duration = 1;
        bool playOnAwake = true;
        public float time { get; set; }
        public MainModule main { get { return new MainModule(this); } }

        public void Play()
        {
            playing = true;
        }

        void stop()
        {
            if (!playing) return;
            playing = false;
            // Unity sends OnParticleSystemStopped only when main.stopAction is Callback. This stub
            // has no stopAction and sends it to every MonoBehaviour on the object whenever a
            // playing system stops.
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList()) PlayerLoop.send(behaviour, "OnParticleSystemStopped");
        }

        internal static void advanceAll(float deltaTime)
        {
            foreach (var system in GameObject.all.ToList().SelectMany(g => g.components.OfType<ParticleSystem>()).ToList())
            {
                var active = system.gameObject.activeInHierarchy;
                if (active && !system.wasActive && system.playOnAwake)
                {
                    system.time = 0;
                    system.playing = true;
                }
                system.wasActive = active;
                if (!active || !system.playing) continue;
                system.time += deltaTime;
                if (system.time >= system.duration) system.stop();
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get { return system.duration; } set { system.duration = value; } }
            public bool playOnAwake { get { return system.playOnAwake; } set { system.playOnAwake = value; } }
        }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>The size of a PNG or JPEG image; a 2x2 texture for anything else.</summary>
        internal static Texture2D fromImage(byte[] data)
        {
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                return new Texture2D(bigEndian(data, 16, 4), bigEndian(data, 20, 4));
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int at = 2; at + 9 < data.Length;)
                {
                    if (data[at] != 0xFF) break;
                    var marker = data[at + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        return new Texture2D(bigEndian(data, at + 7, 2), bigEndian(data, at + 5, 2));
                    }
                    at += 2 + bigEndian(data, at + 2, 2);
                }
            }
            return new Texture2D(2, 2);
        }

        static int bigEndian(byte[] data, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++) value = value << 8 | data[at + i];
            return value;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture.width + "x" + texture.height };
        }
    }
}
