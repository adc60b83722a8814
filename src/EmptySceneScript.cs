using UnityEngine;

public class EmptySceneScript : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void LoadMainScene()
    {
        Application.LoadLevel("Main");
    }
}
