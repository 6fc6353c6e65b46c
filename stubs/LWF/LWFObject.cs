// Stand-in for LWF's Unity component LWFObject (LWF animation library; not rebuilt): loads no
// animation data and draws nothing; it keeps the playing label, the frame rate and the frame
// position that advances with time, which is what the riders' animation code reads and sets.
using UnityEngine;

namespace LWF
{
    /// <summary>A movie clip of an LWF animation; only the root movie is used.</summary>
    public class Movie
    {
        public string currentLabel;
        public bool playing;

        /// <summary>Frames advanced since the last GotoAndPlay.</summary>
        public float currentFrame;

        public void GotoAndPlay(string label)
        {
            currentLabel = label;
            currentFrame = 0f;
            playing = true;
        }
    }

    /// <summary>One loaded LWF animation.</summary>
    public class LWF
    {
        public string name;
        public int frameRate;
        public Movie rootMovie = new Movie();

        public LWF(string _name)
        {
            name = _name;
        }

        public void SetFrameRate(int rate)
        {
            frameRate = rate;
        }

        /// <summary>Advances the root movie by the frames that fit in the elapsed time.</summary>
        public void Exec(float deltaTime)
        {
            if (rootMovie.playing)
            {
                rootMovie.currentFrame += deltaTime * frameRate;
            }
        }
    }
}

/// <summary>
/// Component that owns an LWF animation and advances it every frame while shouldUpdate is set.
/// </summary>
public class LWFObject : MonoBehaviour
{
    public LWF.LWF lwf;
    public bool shouldUpdate = true;

    private bool autoUpdate;

    /// <summary>
    /// Creates the animation named by path; the texture and font prefixes, depth settings and
    /// camera only affect drawing, which the stand-in does not do.
    /// </summary>
    public void Load(string path, string texturePrefix, string fontPrefix, float zOffset, float zRate, int renderQueueOffset, Camera camera, bool _autoUpdate, System.Action<LWF.LWF> lwfLoadCallback)
    {
        lwf = new LWF.LWF(path);
        autoUpdate = _autoUpdate;
        if (lwfLoadCallback != null)
        {
            lwfLoadCallback(lwf);
        }
    }

    public virtual void Update()
    {
        if (lwf != null && autoUpdate && shouldUpdate)
        {
            lwf.Exec(Time.deltaTime);
        }
    }
}
