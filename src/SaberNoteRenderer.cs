/*
 * Sets up a note's look from its SaberNote data. setNote picks a red or blue material by _type and
 * uses circle or arrow by whether _cutDirection is 8. It rotates the note to match the cut
 * direction and exposes that direction as a vector, or null for circle notes. setNoteActive swaps
 * between the normal and active material sets for the same note. init clears hasCut and
 * reactivates the object so it can be reused.
 */
using UnityEngine;

public class SaberNoteRenderer : MonoBehaviour
{
    public SaberNote saberNote;

    public Material redArrowMaterial;
    public Material redCircleMaterial;

    public Material blueArrowMaterial;
    public Material blueCircleMaterial;

    public Material redArrowActiveMaterial;
    public Material redCircleActiveMaterial;

    public Material blueArrowActiveMaterial;
    public Material blueCircleActiveMaterial;

    public bool hasCut;

    public GameObject arrowObject;
    public GameObject circleObject;

    public Vector3? direction;
    public SaberNoteColor color;

    public void init()
    {
        hasCut = false;
        this.gameObject.SetActive(true);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setNoteActive(bool isActive) {
        // Does nothing until setNote has given the renderer a note.
        if (saberNote != null)
        {
            if (isActive)
            {
                switch (saberNote._type)
                {
                    case 0: GetComponent<Renderer>().material = saberNote._cutDirection == 8 ? redCircleActiveMaterial : redArrowActiveMaterial; break;
                    case 1: GetComponent<Renderer>().material = saberNote._cutDirection == 8 ? blueCircleActiveMaterial : blueArrowActiveMaterial; break;
                    // Types other than 0 and 1 keep their current material.
                    default: Debug.Log("bombs not yet supported"); break;
                }
            } else
            {
                switch (saberNote._type)
                {
                    case 0: GetComponent<Renderer>().material = saberNote._cutDirection == 8 ? redCircleMaterial : redArrowMaterial; break;
                    case 1: GetComponent<Renderer>().material = saberNote._cutDirection == 8 ? blueCircleMaterial : blueArrowMaterial; break;
                    default: Debug.Log("bombs not yet supported"); break;
                }
            }

        }
    }

    public void setNote(SaberNote saberNote)
    {
        this.saberNote = saberNote;
        switch (saberNote._type)
        {
            // Type 0 is red, 1 is blue and 3 is a bomb. A bomb keeps whatever material it had, and
            // any other type leaves both material and color as they were.
            case 0: GetComponent<Renderer>().material = saberNote._cutDirection == 8 ? redCircleMaterial : redArrowMaterial; this.color = SaberNoteColor.Red; break;
            case 1: GetComponent<Renderer>().material = saberNote._cutDirection == 8 ? blueCircleMaterial : blueArrowMaterial; this.color = SaberNoteColor.Blue; break;
            case 3: this.color = SaberNoteColor.Bomb; break;
        }

        switch (saberNote._cutDirection)
        {
            // Each code sets a z rotation and a matching direction vector: 0 is up at 180 degrees,
            // 1 down at 0, 2 left, 3 right, 4 to 7 are diagonals, and 8 has no direction. E.g.
            // code 4 gives (-1, 1, 0) at 225 degrees. Diagonal vectors are left at length about
            // 1.41. Unknown codes keep the previous rotation and direction.
            case 0: transform.localEulerAngles = new Vector3(0, 0, 180); direction = Vector3.up; break;
            case 1: transform.localEulerAngles = new Vector3(0, 0, 0); direction = Vector3.down; break;
            case 2: transform.localEulerAngles = new Vector3(0, 0, 270); direction = Vector3.left; break;
            case 3: transform.localEulerAngles = new Vector3(0, 0, 90); direction = Vector3.right; break;
            case 4: transform.localEulerAngles = new Vector3(0, 0, 225); direction = new Vector3(-1, 1, 0); break;
            case 5: transform.localEulerAngles = new Vector3(0, 0, 135); direction = new Vector3(1, 1, 0); break;
            case 6: transform.localEulerAngles = new Vector3(0, 0, 315); direction = new Vector3(-1, -1, 0); break;
            case 7: transform.localEulerAngles = new Vector3(0, 0, 45); direction = new Vector3(1, -1, 0); break;
            case 8: transform.localEulerAngles = new Vector3(0, 0, 0); direction = null; break;
            default: break;
        }

        // Bombs skip this, so their arrow and circle children stay as they were.
        if (color != SaberNoteColor.Bomb)
        {
            if (saberNote._cutDirection == 8)
            {
                arrowObject.SetActive(false);
                circleObject.SetActive(true);
            } else
            {
                circleObject.SetActive(false);
                arrowObject.SetActive(true);
            }
        }
    }
}
