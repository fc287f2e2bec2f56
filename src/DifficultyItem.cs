using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One difficulty of the selected song; its button picks it.
/// </summary>
public class DifficultyItem : MonoBehaviour
{
    public TextMeshProUGUI text;
    public Image panel;
    public Color selectedColor = Color.white;
    public Color normalColor = new Color(0, 0, 0, 0);
    public SaberDifficultyLevel difficulty;

    public void init(SaberDifficultyLevel level)
    {
        difficulty = level;
        text.text = level.difficulty;
        deSelect();
    }

    /// <summary>
    /// Target of the item's button.
    /// </summary>
    public void onClick()
    {
        SongSelectionController.instance.selectDifficultyForSong(this);
    }

    public void select()
    {
        panel.color = selectedColor;
        text.fontStyle = FontStyles.Bold;
    }

    public void deSelect()
    {
        panel.color = normalColor;
        text.fontStyle = FontStyles.Normal;
    }
}
