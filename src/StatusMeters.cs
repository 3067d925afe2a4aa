/*
 * Draws nutrition, hydration and health as bars sized as a percentage of the health bar's starting
 * width. A label pulses toward red at its critical value, and particles are emitted for each point
 * of health gained or lost since the previous update. Awake records the full width and runs the
 * first update; later updates depend on outside callers.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StatusMeters : MonoBehaviour {
	public GameObject glow;
	public TextMeshProUGUI nutritionLabel, hydrationLabel, healthLabel;
	public Image nutritionMeter, hydrationMeter, healthMeter;
	public ParticleSystem healthUpParticles;
	public ParticleSystem healthDownParticles;
	private float meterFullWidth;
    public int lastHealth = -1;

	public PlayerCharacter player { get { return InGame.instance.player; } }

	void Awake() {
		meterFullWidth = healthMeter.rectTransform.sizeDelta.x;
		updateMeters();
    }
	
	public void updateMeters() {
		// Skips until a full width is known and the game instance exists.
		if (meterFullWidth == 0 || InGame.instance == null) return;
		setMeterWidth(nutritionMeter, player.nutrition);
		setMeterWidth(hydrationMeter, player.hydration);
		setMeterWidth(healthMeter, player.health);
		if (player.nutrition == 0) {
			nutritionLabel.color = Color.Lerp(Color.white, Color.red, Common.pulsateBetween(0, 1, 5, 0));
		} else {
			nutritionLabel.color = Color.white;
		}
		if (player.hydration == 0) {
			hydrationLabel.color = Color.Lerp(Color.white, Color.red, Common.pulsateBetween(0, 1, 5, 0));
		} else {
			hydrationLabel.color = Color.white;
		}
		if (player.health == 1) {
			healthLabel.color = Color.Lerp(Color.white, Color.red, Common.pulsateBetween(0, 1, 5, 0));
		} else {
			healthLabel.color = Color.white;
		}

        // lastHealth starts at -1, so the first update only records health and emits nothing.
        if (lastHealth > -1) {
            int change = player.health - lastHealth;
            if (change > 0) {
                healthUpParticles.Emit(change);
            }
            else if (change < 0) {
                healthDownParticles.Emit(-change);
            }
        }
        lastHealth = player.health;
    }
	
	private void setMeterWidth(Image meter, int percent) {
		// For example, full width 200 and percent 45 gives 90; fractions are truncated.
		int width = (int)(meterFullWidth * (percent/100f));
		Common.setWidth(meter.rectTransform, width);
	}
}
