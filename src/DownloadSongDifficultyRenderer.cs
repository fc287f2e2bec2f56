/*
 * Switches one difficulty badge between a highlighted look with black text and an inactive look
 * that uses the inspector colours; by default the inactive panel is fully transparent.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DownloadSongDifficultyRenderer : MonoBehaviour
{
    public Image panel;
    public TextMeshProUGUI text;
    public Color panelActiveColor;
    public Color panelInactiveColor = new Color(0,0,0,0);
    public Color textInActiveColor;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void setHighlighted(bool isPresent)
    {
        if (isPresent)
        {
            this.panel.color = this.panelActiveColor;
            this.text.color = Color.black;
        }
        else
        {
            this.panel.color = this.panelInactiveColor;
            this.text.color = this.textInActiveColor;
        }
    }
}
