/*
 * Each frame, shows the lives count as full or crossed heart sprites, or swaps the hearts panel
 * for the timer panel once lives reach zero or below.
 */
using UnityEngine;
using UnityEngine.UI;

public class LivesController : MonoBehaviour
{
    public Sprite heart_sprite;
    public Sprite heart_crossed_sprite;
    public GameObject lives_panel;
    public GameObject timer_panel;
    public int lives;
    public Text timerText;

    private Image[] hearts;

    // Use this for initialization
    void Start()
    {
        hearts = lives_panel.GetComponentsInChildren<Image>();
    }

    public void SetLives()
    {
        SetLivesCount(lives);
    }

    public void SetLivesCount(int count)
    {
        if (count > 0)
        {
            lives_panel.SetActive(true);
            timer_panel.SetActive(false);
            foreach (Image heart in hearts)
            {
                // Hearts fill from the last sibling backward: with 3 hearts and count 2, indices 1
                // and 2 are full and index 0 is crossed.
                if (hearts.Length - heart.transform.GetSiblingIndex() <= count) heart.sprite = heart_sprite; else heart.sprite = heart_crossed_sprite;
            }
            
        }
        else
        {
            lives_panel.SetActive(false);
            timer_panel.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Polling every frame means any change to lives shows within a frame.
        SetLives();
    }
}
