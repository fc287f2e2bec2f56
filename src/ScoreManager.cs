/*
 * Tracks score, combo, multiplier and life for one play and shows them on the HUD. goodCut scores
 * a cut out of 110 from direction, speed and timing, multiplies it and builds up the multiplier.
 * badCut and miss both go through breakCombo, which drains life and calls the pause controller's
 * Fail once when life reaches 0, unless noFail is set. onSongFinish compares the score with the
 * best possible for the note count, writes the result and rank to shared storage and exits through
 * SceneNavigator.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

public class ScoreManager : MonoBehaviour
{

    private int currentScore;
    private int currentMultiplier;
    private int currentCombo;
    private int currentMultiplierProgress;

    private int nextMultiplierGoal;

    public bool useCoolCutScoreEffect;

    public PauseController pauseController;

    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI multiplierText;
    public TextMeshProUGUI comboText;
    public Image fadeImage;

    public Slider healthSlider;
    public Slider multiplierSlider;

    private int currentLife;
    public int maxLife;
    public int maxMultiplier;

    public bool noFail;

    public GameObject cutScorePrefab;
    public CutScoreRenderer cutScoreLowSettingGameObject;
    public GameObject missPrefab;
    public GameObject badCutPrefab;

    int numHits;
    bool hasFailed;

    private void updateUI()
    {
        scoreText.text = currentScore.ToString();
        multiplierText.text = currentMultiplier.ToString() + "x";
        comboText.text = currentCombo.ToString();

        healthSlider.value = (float)currentLife / maxLife;

        
        // The bar shows progress toward the next doubling and is full at maxMultiplier: 1 of 4
        // cuts at 2x reads 0.25.
        multiplierSlider.value = (currentMultiplier == maxMultiplier) ? 1f : ((float)currentMultiplierProgress / nextMultiplierGoal);
    }

    public int getLife()
    {
        return currentLife;
    }

    private static ScoreManager _instance;

    /// <summary>
    /// Returns the scene's existing manager, or creates a new GameObject holding one.
    /// </summary>
    public static ScoreManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(ScoreManager)) as ScoreManager;

                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    _instance = container.AddComponent<ScoreManager>();
                    container.name = "ScoreManager (Singleton)";
                }
            }
            return _instance;
        }
    }

    // Use this for initialization
    void Start()
    {
        init();
        SimplePool.Preload(cutScorePrefab, 10);
        SimplePool.Preload(missPrefab, 5);
        SimplePool.Preload(badCutPrefab, 5);
    }

    public void init()
    {
        currentScore = 0;
        numHits = 0;
        currentMultiplier = 1;
        currentCombo = 0;
        currentMultiplierProgress = 0;
        // Life starts at half, by integer division: maxLife 25 gives 12.
        currentLife = maxLife / 2;
        nextMultiplierGoal = 2;
        updateUI();
        hasFailed = false;
    }


    public void goodCut(Vector3 cutVector, Vector3 targetDirection, float targetTime, float actualTime, Vector3 cutHitPosition)
    {
        // Direction earns up to 30 from the dot product with the target. Speed earns up to 40,
        // reaching full at a cut length of Screen.height / 40 (integer division, 27 on a
        // 1080-pixel screen). Timing earns up to 40, falling to 0 at 0.15 s off, so 0.075 s off
        // earns 20.
        var directionScore = Mathf.Clamp(Vector3.Dot(cutVector.normalized, targetDirection), 0f, 1f) * 30f;
        var swingSpeedScore = Mathf.Clamp(cutVector.magnitude / (Screen.height / 40), 0f, 1f) * 40;
        var timeScore = Mathf.Clamp((0.15f - Mathf.Abs(actualTime - targetTime)) / 0.15f, 0f, 1f) * 40f;

        var totalScore = Mathf.RoundToInt(Mathf.Clamp(directionScore + swingSpeedScore + timeScore, 0f, 110f));

        if (useCoolCutScoreEffect)
        {
            Vector3 position = new Vector3(cutHitPosition.x, -0.5f, 5.5f);
            var cutScore = SimplePool.Spawn(cutScorePrefab, position, Quaternion.identity);
            cutScore.GetComponent<CutScoreRenderer>().init(totalScore.ToString(), useCoolCutScoreEffect);
        }
        else
        {
            cutScoreLowSettingGameObject.init(totalScore.ToString(), false);
        }
        currentScore += totalScore * currentMultiplier;
        currentCombo++;
        // The multiplier doubles when progress reaches the goal, and the goal doubles with it: 2
        // cuts reach 2x, 4 more reach 4x and 8 more reach 8x, up to maxMultiplier.
        if (currentMultiplier < maxMultiplier)
        {
            currentMultiplierProgress++;
            if (currentMultiplierProgress >= nextMultiplierGoal)
            {
                currentMultiplierProgress = 0;
                currentMultiplier *= 2;
                nextMultiplierGoal *= 2;
            }
        }
        if (currentLife < maxLife)
        {
            currentLife += 1;
        }
        numHits++;
        updateUI();
    }

    public void badCut(Vector3 badCutPosition)
    {
        Vector3 position = new Vector3(badCutPosition.x, badCutPosition.y, 5.5f);
        SimplePool.Spawn(badCutPrefab, position, Quaternion.identity);
        breakCombo();
    }

    private void breakCombo()
    {
        currentCombo = 0;
        // Each break costs 5 life, floored at 0, and halves the multiplier and goal together, so
        // 4x with goal 8 drops to 2x with goal 4.
        currentLife = Mathf.Max(currentLife - 5, 0);
        currentMultiplierProgress = 0;
        if (currentMultiplier > 1)
        {
            currentMultiplier /= 2;
            nextMultiplierGoal /= 2;
        }
        updateUI();

        // hasFailed makes Fail fire only once until init resets it.
        if (currentLife == 0 && !noFail && !hasFailed)
        {
            pauseController.Fail();
            hasFailed = true;
        }
    }

    public void miss(Vector3 noteMissPosition)
    {
        Vector3 position = new Vector3(noteMissPosition.x, noteMissPosition.y, 5.5f);
        var missObject = SimplePool.Spawn(missPrefab, position, Quaternion.identity);
        missObject.GetComponent<CutScoreRenderer>().init("miss", true);
        breakCombo();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Best possible score with every cut at 110: 2 notes at 1x, 4 at 2x, 8 at 4x, the rest at 8x
    /// (880 each). 20 notes give 220 + 880 + 3520 + 6 × 880 = 9900, and 5 notes stop in the second
    /// tier at 220 + 660 = 880. currentMultiplier serves as the running factor.
    /// </summary>
    int calcMaxScore(int totalNotes)
    {
        int maxScore = 0;

        var maxMultipliers = new List<int> { 2, 4, 8 };

        currentMultiplier = 1;

        while (maxMultipliers.Count > 0)
        {
            var currentMult = maxMultipliers[0];
            maxMultipliers.RemoveAt(0);
            if (totalNotes >= currentMult)
            {
                totalNotes -= currentMult;
                maxScore += 110 * currentMult * currentMultiplier;
                currentMultiplier *= 2;
            }
            else
            {
                maxScore += 110 * totalNotes * currentMultiplier;

                totalNotes = 0;
                break;
            }
        }
        maxScore += totalNotes * 880;

        return maxScore;
    }

    public void onSongFinish(int totalNotes)
    {
        CrossSceneDataStorage.instance.state = SongState.SUCCESS;
        CrossSceneDataStorage.instance.score = currentScore;
        // The hit count is capped at the note total.
        CrossSceneDataStorage.instance.numHits = Mathf.Min(totalNotes, numHits);
        CrossSceneDataStorage.instance.numTotalHits = totalNotes;

        var maxScore = calcMaxScore(totalNotes);

        // Ratio of score to best: above 0.95 is SS, above 0.85 S, above 0.675 A, above 0.5 B,
        // anything lower C.
        var stars = (float)currentScore / maxScore;

        var rank = "C";

        if (stars > 0.95f)
        {
            rank = "SS";
        }
        else if (stars > 0.85f)
        {
            rank = "S";
        }
        else if (stars > 0.675f)
        {
            rank = "A";
        }
        else if (stars > 0.5f)
        {
            rank = "B";
        }
        CrossSceneDataStorage.instance.rank = rank;
        SceneNavigator.instance.exit();
    }

}
