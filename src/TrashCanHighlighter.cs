/*
 * While the trash can is shown, swaps its first child's sprite to an open or closed image,
 * depending on how close this spawned sample is to the object tagged TrashCan. The sample's
 * position is shifted by its xOffset.
 */
using UnityEngine;

public class TrashCanHighlighter : MonoBehaviour
{

    public GameObject trashCan;
    public Animator trashCanAnim;
    public float xOffset;

    public void OnEnable()
    {
        // With no can assigned, the one held by CreateController on the main camera is used.
        if (trashCan == null)
        {
            trashCan = Camera.main.GetComponent<CreateController>().trashCan;
        }
        if (trashCanAnim == null)
        {
            trashCanAnim = trashCan.GetComponent<Animator>();
        }

        xOffset = gameObject.GetComponent<SpawnedSample>().xOffset;
    }

    public void Update()
    {

        // Read again each frame so that changes to SpawnedSample's offset take effect at once.
        xOffset = gameObject.GetComponent<SpawnedSample>().xOffset;

        if (trashCan.activeSelf == true)

        {
            // z is zeroed on this side only, so the trash can's own z still adds to the distance.
            Vector3 thisVec = new Vector3(transform.position.x + xOffset, transform.position.y, 0);
            float distance = Vector3.Distance(thisVec, GameObject.FindGameObjectWithTag("TrashCan").transform.position);

            // Within 1.2 world units the lid shows as open.
            if (distance <= 1.2)
            {

                trashCan.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/TrashOpen");


            }

            else
            {
                trashCan.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/TrashClosed");

            }

        }

    }


}
