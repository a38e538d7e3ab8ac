using UnityEngine;
using UnityEngine.UI; // Wajib untuk fillAmount

public class HealthUI : MonoBehaviour
{
    [Header("Referensi Gambar Hati")]
    public Image[] heartIcons; // Masukkan 3 atau 4 gambar hati di sini

    /// <summary>
    /// Each heart shows one unit of health, so health 1.25 fills heart 0 fully, heart 1 a quarter,
    /// and the rest empty.
    /// </summary>
    public void UpdateHealthUI(float currentHealth)
    {
        for (int i = 0; i < heartIcons.Length; i++)
        {
            // LOGIKA UTAMA:
            // Jika health 2.5, hati ke-0 dapat 1, hati ke-1 dapat 1, hati ke-2 dapat 0.5, hati ke-3 dapat 0.
            float fill = Mathf.Clamp01(currentHealth - i);
            heartIcons[i].fillAmount = fill;
        }
    }
}
