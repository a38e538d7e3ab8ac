using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Button callbacks; the scene name must be in the build settings or loading fails at runtime.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    // Panggil fungsi ini dari tombol Play
    public void PlayGame()
    {
        // Memuat scene bernama "Boss1"
        // Pastikan nama scene di sini SAMA PERSIS dengan nama file scene di folder Project
        SceneManager.LoadScene("Boss1");
    }

    // Panggil fungsi ini dari tombol Quit
    public void QuitGame()
    {
        Debug.Log("Game Quit!");
        // Has no effect in the editor, so the log line is the only sign the button worked there.
        Application.Quit();
    }
}
