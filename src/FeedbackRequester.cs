/*
 * Drives a feedback dialog: Show opens it on the question page, a yes or no answer switches to the
 * positive or negative follow-up page, and either button there hides the whole dialog. The
 * follow-up yes buttons only log a message before closing. All three page fields must be assigned.
 */
using UnityEngine;

public class FeedbackRequester : MonoBehaviour
{
    [Header("Parts")]
    public GameObject questionPage;

    public GameObject negativeFeelingPage;
    public GameObject positiveFeelingPage;

    public void Show()
    {
        gameObject.SetActive(true);
        // Each page method sets all three pages, so exactly one is visible whatever state came
        // before.
        questionPage.SetActive(true);
        negativeFeelingPage.SetActive(false);
        positiveFeelingPage.SetActive(false);
    }

    public void QuestionYesButtonClicked()
    {
        ShowPositiveFeelingPage();
    }

    public void QuestionNoButtonClicked()
    {
        ShowNegativeFeelingPage();
    }

    private void ShowNegativeFeelingPage()
    {
        questionPage.SetActive(false);
        negativeFeelingPage.SetActive(true);
        positiveFeelingPage.SetActive(false);
    }

    private void ShowPositiveFeelingPage()
    {
        questionPage.SetActive(false);
        negativeFeelingPage.SetActive(false);
        positiveFeelingPage.SetActive(true);
    }

    private void Close()
    {
        // Deactivates only the root, so pages keep their state until Show resets them.
        gameObject.SetActive(false);
    }

    public void NegativeFeelingYesButtonClicked()
    {
        print("[i] Directing user to email client");
        Close();
    }

    public void NegativeFeelingNoButtonClicked()
    {
        Close();
    }

    public void PositiveFeelingYesButtonClicked()
    {
        print("[i] Directing user to Play Store rating");
        Close();
    }

    public void PositiveFeelingNoButtonClicked()
    {
        Close();
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
