/*
 * Applies the graphics setting once at scene start. LOW halves the screen resolution and widens
 * light bars and saber trails, HIGH turns on the score manager's cut-score effect, and MEDIUM
 * changes nothing.
 */
using UnityEngine;

public class QualityManager : MonoBehaviour
{
    public LightController lights;
    public TrailRenderer[] trails;

    // Start is called before the first frame update
    void Start()
    {
        if (CrossSceneDataStorage.instance.settings.graphics == GraphicSettings.LOW)
        {
            // The first resolution seen is stored only once, so a later LOW scene halves the
            // original size again rather than halving an already halved one; e.g. 2560x1440 always
            // gives 1280x720.
            if(CrossSceneDataStorage.instance.initialScreenSize == null)
            {
                CrossSceneDataStorage.instance.initialScreenSize = Screen.currentResolution;
            }
            Resolution res = CrossSceneDataStorage.instance.initialScreenSize.Value;
            Screen.SetResolution(res.width / 2, res.height / 2, true);

            lights.setLightBarScale(1.8f);
            foreach (TrailRenderer renderer in trails)
            {
                renderer.widthMultiplier = 1.5f;
            }
        } else if(CrossSceneDataStorage.instance.settings.graphics == GraphicSettings.MEDIUM) {

        } else if (CrossSceneDataStorage.instance.settings.graphics == GraphicSettings.HIGH)
        {
            ScoreManager.instance.useCoolCutScoreEffect = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
