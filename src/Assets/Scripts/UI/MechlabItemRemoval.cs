/*
 * Collapses a UI image row, then deletes it. Start records the height, removes the Button and
 * stops raycasts so the row can't be clicked again. Update shrinks the height at eight times its
 * starting height per second, about an eighth of a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class MechlabItemRemoval : MonoBehaviour
{
    private Image main;
    private float height;
    private float maxHeight;

    private void Start()
    {
        this.main = base.gameObject.GetComponent<Image>();
        this.height = this.main.rectTransform.rect.height;
        this.maxHeight = this.height;

        var btn = this.main.gameObject.GetComponent<Button>();
        if (btn != null)
        {
            btn.onClick.RemoveAllListeners();
            Destroy(btn);
        }

        this.main.raycastTarget = false;
    }

    private void Update()
    {
        this.height = Mathf.MoveTowards(this.height, 0, Time.deltaTime * (this.maxHeight*8));
        this.main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.height);

        if (this.height <= 0)
            Destroy(this.gameObject);
    }
}
