/*
 * Runs a two-player character select screen. Each player moves a cursor across the slots with the
 * Move action of their own PlayerInput, confirms with the gamepad's south button and cancels with
 * the east button. Any change in selection or ready state goes through RefreshUI, which redraws
 * every slot sprite and places both cursors. When both players are ready, their slot indices are
 * saved to PlayerPrefs as P1Char and P2Char and nextScene is loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.UI;
public class CharacterSelectManager : MonoBehaviour
{
    [Header("UI")]
    public RectTransform[] slotPositions;
    public Image[] slotImages;

    [Header("Cursor")]
    public RectTransform cursorP1;
    public RectTransform cursorP2;

    [Header("Sprites")]
    public Sprite[] normalSprites;
    public Sprite[] hoverSprites;
    public Sprite[] readySprites;

    [Header("Player Input")]
    public PlayerInput player1;
    public PlayerInput player2;

    /// <summary>
    /// P1 starts on the first slot and P2 on the last.
    /// </summary>
    int[] index = new int[2];
    bool[] ready = new bool[2];

    float moveDelay = 0.25f;
    /// <summary>
    /// Time of each player's last accepted stick tilt. Together with moveDelay, a held stick steps
    /// one slot every 0.25 seconds.
    /// </summary>
    float[] lastMove = new float[2];

    public string nextScene = "Boss1";

    void Start()
    {
        index[0] = 0;
        index[1] = slotPositions.Length - 1;

        ready[0] = false;
        ready[1] = false;

        RefreshUI();
    }

    void Update()
    {
        HandlePlayer(0, player1);
        HandlePlayer(1, player2);

        // Checked every frame, so the scene loads on the first frame in which both players are
        // ready.
        if (ready[0] && ready[1])
        {
            PlayerPrefs.SetInt("P1Char", index[0]);
            PlayerPrefs.SetInt("P2Char", index[1]);
            SceneManager.LoadScene(nextScene);
        }
    }

    // ---------------- INPUT ----------------

    void HandlePlayer(int id, PlayerInput pi)
    {
        if (pi == null) return;

        if (!pi.actions.enabled)
            pi.actions.Enable();

        Vector2 move = pi.actions["Move"].ReadValue<Vector2>();

        // 🔥 hentikan gerak kalau sudah ready
        if (!ready[id] && Time.time - lastMove[id] > moveDelay)
        {
            if (move.x > 0.5f) TryMove(id, 1);
            else if (move.x < -0.5f) TryMove(id, -1);

            // The cooldown restarts on any strong tilt, even when the clamp keeps the cursor at
            // the edge.
            if (Mathf.Abs(move.x) > 0.5f) lastMove[id] = Time.time;
        }

        // ---------------- INPUT KONFIRMASI (USING GAMEPAD) ----------------
        var gamepad = pi.devices.Count > 0 ? pi.devices[0] as Gamepad : null;
        // Only the player's first device is checked, and only if it is a Gamepad. Other devices
        // can move the cursor but can't confirm or cancel.
        if (gamepad == null) return;

        if (gamepad.buttonSouth.wasPressedThisFrame)
        {
            ready[id] = true;
            RefreshUI();
        }

        if (gamepad.buttonEast.wasPressedThisFrame)
        {
            ready[id] = false;
            RefreshUI();
        }
    }

    void TryMove(int id, int dir)
    {
        int newIndex = index[id] + dir;
        // The cursor does not wrap around at the ends. At an edge the index stays the same, but
        // the UI is still refreshed.
        newIndex = Mathf.Clamp(newIndex, 0, slotPositions.Length - 1);
        index[id] = newIndex;
        RefreshUI();
    }

    // ---------------- UI ----------------

    void RefreshUI()
    {
        // reset semua ke normal
        for (int i = 0; i < slotImages.Length; i++)
        {
            // All three sprite arrays are indexed by slot, so each needs an entry for every
            // slotImages entry.
            slotImages[i].sprite = normalSprites[i];
        }

        int p1 = index[0];
        int p2 = index[1];

        // When both players share a slot, it shows the ready sprite if either one of them is
        // ready.
        if (p1 == p2)
        {
            // 🔥 KASUS SAMA
            if (ready[0] || ready[1])
                slotImages[p1].sprite = readySprites[p1];
            else
                slotImages[p1].sprite = hoverSprites[p1];
        }
        else
        {
            // P1
            if (ready[0])
                slotImages[p1].sprite = readySprites[p1];
            else
                slotImages[p1].sprite = hoverSprites[p1];

            // P2
            if (ready[1])
                slotImages[p2].sprite = readySprites[p2];
            else
                slotImages[p2].sprite = hoverSprites[p2];
        }

        UpdateCursor();
    }

    void UpdateCursor()
    {
        if (cursorP1)
        {
            cursorP1.position = slotPositions[index[0]].position;
            // The cursor is hidden while that player is ready and shown again after they cancel.
            cursorP1.gameObject.SetActive(!ready[0]); // 🔥 sembunyikan kalau ready
        }

        if (cursorP2)
        {
            cursorP2.position = slotPositions[index[1]].position;
            cursorP2.gameObject.SetActive(!ready[1]); // 🔥 sembunyikan kalau ready
        }
    }
}
