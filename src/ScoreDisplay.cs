using SollaVik;
using Zalvivo;
using UnityEngine;
using UnityEngine.UI;

public class ScoreDisplay : MonoBehaviour
{
    public Text scoreLabel;

    void Start()
    {
        // The listener is never removed.
        Messenger.AddListener<NScoreUpdated>(OnScoreUpdate);
    }

    private void OnScoreUpdate(NScoreUpdated msg)
    {
        scoreLabel.text = msg.score.ToString();
    }
}
