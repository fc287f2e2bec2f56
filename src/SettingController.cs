/*
 * Edits the shared settings in CrossSceneDataStorage from a panel: graphics tier, vibration
 * strength and audio offset delay, with init copying stored values into the controls.
 * Recalibration is a loop driven by Update. After each cycle of totalTime seconds it schedules the
 * other of two clips playDelay seconds ahead, sweeps a slider across the cycle and places a marker
 * where the sound should land under the current offset, so changeOffset can be tuned until sound
 * and marker meet. startCalibration and stopCalibration toggle the loop, and deactivate ends it if
 * it is running.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using static CrossSceneDataStorage;

public class SettingController : MonoBehaviour
{
    public DownloadSongDifficultyRenderer lowGraphics;
    public DownloadSongDifficultyRenderer mediumGraphics;
    public DownloadSongDifficultyRenderer highGraphics;

    public Slider forceFeedbackSlider;
    public TextMeshProUGUI forceFeedbackText;
    public Slider calibartionSlider;
    public Image calibrationImage;
    public TextMeshProUGUI calibrationText;
    public TextMeshProUGUI calibrationButtonText;
    public RectTransform sliderLeft;
    public RectTransform sliderRight;
    public float totalTime = 2.5f;
    public AudioSource calibrationAudioSource;
    public GameObject recalibratePanel;

    public AudioClip clip1;
    public AudioClip clip2;

    private bool isRecalibrating;
    /// <summary>
    /// True between PlayScheduled and the source reporting playing, so Update does not schedule a
    /// second clip during that delay.
    /// </summary>
    private bool audioScheduled;

    private float lastCalibrationStartTime;
    private float playDelay = 1f;

    void Start()
    {
        
    }

    void Update()
    {
        // A new cycle starts only once the last clip has stopped and totalTime has passed since
        // the previous start; the clip alternates between clip1 and clip2.
        if (isRecalibrating && !audioScheduled && !calibrationAudioSource.isPlaying && (Time.time - lastCalibrationStartTime) > totalTime)
        {
            if (calibrationAudioSource.clip == clip1)
            {
                calibrationAudioSource.clip = clip2;
            }
            else
            {
                calibrationAudioSource.clip = clip1;
            }
            calibrationAudioSource.PlayScheduled(AudioSettings.dspTime + playDelay);
            lastCalibrationStartTime = Time.time;
            audioScheduled = true;
        }
        else if (isRecalibrating && audioScheduled && calibrationAudioSource.isPlaying)
        {
            audioScheduled = false;
        }

        if (isRecalibrating)
        {
            calibartionSlider.value = (Time.time - lastCalibrationStartTime) / totalTime;
            // The marker sits at (playDelay + offsetDelay) / totalTime along the track: an offset
            // of 0.2 s puts it at 0.48.
            calibrationImage.gameObject.GetComponent<RectTransform>().position = Vector3.Lerp(sliderLeft.transform.position, sliderRight.transform.position, (playDelay + CrossSceneDataStorage.instance.settings.offsetDelay) / totalTime);

            // Alpha is 1 at the expected sound time and falls with distance from it, floored at
            // 0.5: 0.2 s away gives 0.8.
            var calibrationTime = Mathf.Abs(Time.time - lastCalibrationStartTime - playDelay - CrossSceneDataStorage.instance.settings.offsetDelay);

            var alpha = Mathf.Max(0.5f, (1f - calibrationTime));
            

            calibrationImage.color = new Color(calibrationImage.color.r, calibrationImage.color.g, calibrationImage.color.b, alpha);
        }
    }

    public void init()
    {
        SetGraphics((int)CrossSceneDataStorage.instance.settings.graphics);

        setForceFeedback(CrossSceneDataStorage.instance.settings.vibrationStrength);

        setCalibration();
    }

    public void SetGraphics(int targetGraphics)
    {
        lowGraphics.setHighlighted(false);
        mediumGraphics.setHighlighted(false);
        highGraphics.setHighlighted(false);

        switch (targetGraphics)
        {
            case 0:
                lowGraphics.setHighlighted(true);
                CrossSceneDataStorage.instance.settings.graphics = GraphicSettings.LOW;
                break;
            case 1:
                CrossSceneDataStorage.instance.settings.graphics = GraphicSettings.MEDIUM;
                mediumGraphics.setHighlighted(true);
                break;
            case 2:
                CrossSceneDataStorage.instance.settings.graphics = GraphicSettings.HIGH;

                highGraphics.setHighlighted(true);
                break;
            // An unknown value leaves all three unhighlighted and the stored setting unchanged.
            default:
                Debug.LogError("Can't set graphics to " + targetGraphics);
                break;
        }
    }

    public void OnForceFeedbackChanged()
    {
        // Slider steps become strength in tens: 3.7 floors to 30.
        var fforce = Mathf.FloorToInt(forceFeedbackSlider.value) * 10;
        setForceFeedback(fforce);
        Vibrator.instance.vibrate(fforce);
    }

    private void setForceFeedback(int targetForce)
    {
        // Integer division maps the stored strength back to a step: 35 becomes 3. A strength of 0
        // is shown as OFF.
        forceFeedbackSlider.value = targetForce / 10;
        forceFeedbackText.text = (targetForce > 0) ? targetForce.ToString() : "OFF";
        CrossSceneDataStorage.instance.settings.vibrationStrength = targetForce;
    }

    public void onRecalibrateButton()
    {
        if (!isRecalibrating)
        {
            startCalibration();
        }
        else
        {
            stopCalibration();
        }
    }

    public void deactivate()
    {
        if (isRecalibrating)
        {
            stopCalibration();
        }
    }

    private void setCalibration()
    {
        // Two decimals with a seconds suffix, such as 0.25s.
        calibrationText.text = CrossSceneDataStorage.instance.settings.offsetDelay.ToString("n2") + "s";
    }

    public void changeOffset(float delta)
    {
        CrossSceneDataStorage.instance.settings.offsetDelay += delta;
        // The offset stays within -0.5 to 0.7 s: 0.65 plus 0.1 clamps to 0.7.
        CrossSceneDataStorage.instance.settings.offsetDelay = Mathf.Clamp(CrossSceneDataStorage.instance.settings.offsetDelay, -0.5f, 0.7f);
        setCalibration();
    }

    void stopCalibration()
    {
        calibrationAudioSource.Stop();
        // Disabling the source and clearing both flags stop Update from scheduling another clip.
        calibrationAudioSource.enabled = false;
        audioScheduled = false;
        isRecalibrating = false;
        calibrationButtonText.text = "Recalibrate";
        recalibratePanel.SetActive(false);
    }

    void startCalibration()
    {
        calibrationAudioSource.enabled = true;
        audioScheduled = false;
        isRecalibrating = true;
        calibrationButtonText.text = "Done";
        recalibratePanel.SetActive(true);
    }
}
