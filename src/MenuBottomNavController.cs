/*
 * Styles one bottom-navigation tab as selected or unselected. The selected tab gets the active
 * colours, bold text at the active size and an enlarged background. An unselected tab reverts to
 * the inactive colours, normal text and unit scale.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuBottomNavController : MonoBehaviour
{
    public Image panel;
    public TextMeshProUGUI text;
    public Color panelActiveColor;
    public Color panelInactiveColor = new Color(0, 0, 0, 0);
    public Color textInactiveColor;
    public int activeFontSize;
    public int inActiveFontSize;
    public Vector3 activeBackgroundSize;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setHighlighted(bool isPresent)
    {
        if (isPresent)
        {
            this.panel.color = this.panelActiveColor;
            this.text.color = Color.black;
            this.text.fontSize = this.activeFontSize;
            this.text.fontStyle = FontStyles.Bold;
            this.panel.transform.localScale = this.activeBackgroundSize;
            // Disabling the button stops the active tab from being pressed again; the else branch
            // turns it back on.
            this.GetComponent<Button>().interactable = false;

        }
        else
        {
            this.GetComponent<Button>().interactable = true;
            this.panel.color = this.panelInactiveColor;
            this.text.color = this.textInactiveColor;
            this.text.fontSize = this.inActiveFontSize;
            this.text.fontStyle = FontStyles.Normal;
            this.panel.transform.localScale = Vector3.one;
        }
    }
}
