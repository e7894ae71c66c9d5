/*
 * Keeps a single static Instance, and later copies destroy their own GameObject in Awake.
 * GetDirector looks up the PlayableDirector on the instance's GameObject on each call.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayableDirectorManager : MonoBehaviour
{
    public static PlayableDirectorManager Instance { get; private set; }

    // Awake is called when the script instance is being loaded
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
    }

    void Start()
    {
    }

    void Update()
    {
        
    }

    public PlayableDirector GetDirector()
    {
        return this.gameObject.GetComponent<PlayableDirector>();
    }
}
