using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIManager : MonoBehaviour {

	// Private variables.
	private Camera charCam;
	private PlayerHandler handler;

	private bool isMenuActive;
	private Image panel_HUD;
	private Image panel_menu;
	private Image panel_winScreen;

	private Image bar_firePower;
	private Image bar_powerup;
	private Image indicator_cooldown;
	private Image img_icon;

	private Text text_gameTime;
	private Text text_ability;

	public LayerMask maskEverything;
	public LayerMask maskNothing;
	private bool isBlurred;

	private int activeIcon;

	private bool hasWon;

	public float lerpSpeed = 6.0f;

	[Header("Sprite Settings")]
	public Color staminaColor = Color.white;
	public Color staminaRegenColor = Color.cyan;
	public Sprite[] icons = new Sprite[2];

	private void Start () {

		// Assign target camera.
		charCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		handler = GameObject.Find("Players Handler").GetComponent<PlayerHandler>();

		// Assign UI panels.
		panel_HUD = GetPanel("HUD");
		panel_menu = GetPanel("Menu");
		panel_winScreen = GetPanel("WinScreen");

		// Assign UI sprite renderers.
		bar_firePower = GetImage(panel_HUD, "FirePower");
		bar_powerup = GetImage(panel_HUD, "Powerup");
		img_icon = GetImage(panel_HUD, "Icon");

		// Reset menu scale.
		panel_menu.rectTransform.localScale = Vector3.zero;

		// Assign indicator.
		indicator_cooldown = bar_firePower.transform.Find("Image_CooldownIndicator").GetComponent<Image>();
		// Rotates the cooldown marker so it sits at the cooldownRequirement fraction of the fill
		// circle, e.g. a requirement of 0.25 gives 270 degrees. It is set once here, so later
		// changes to the requirement are not reflected.
		indicator_cooldown.transform.eulerAngles = new Vector3(0.0f, 0.0f, 360.0f - (360.0f * handler.cooldownRequirement));

		// Assign texts.
		text_gameTime = GetText(panel_HUD, "GameTime");
		text_ability = GetText(panel_HUD, "Ability");

	}

	private void Update() {

		// Once the match is won, Escape loads the first scene instead of toggling the pause menu.
		// This check runs before the handler block, so it still works while timeScale is zero.
		if (hasWon && Input.GetButtonDown("Escape")) {
			Time.timeScale = 1.0f;
			SceneManager.LoadScene(0);
			return;
		}

		if (handler != null) {

			// Check if time is up. If so, show endgame screen.
			if (Input.GetButtonDown("Escape") || (handler.gameTime <= 0.0f && !hasWon)) {

				// Time running out takes priority over Escape: an open pause menu is closed first,
				// then the win screen is shown and time is frozen. Setting hasWon stops this
				// branch from re-entering every frame.
				if (handler.gameTime <= 0.0f) {
					if (isMenuActive)
						ActivatePauseMenu();
					panel_winScreen.rectTransform.localScale = Vector3.one;
					Time.timeScale = 0.0f;
					hasWon = true;
				} else {
					ActivatePauseMenu();
				}

			}

			// Auto-select UI elements with keyboard while menu is active.
			if (isMenuActive) {
				if (Input.GetKeyDown("1"))
					ActivateOption("Resume");
				if (Input.GetKeyDown("2"))
					ActivateOption("Exit");
			}

			// Change firepower bar's colour depending on the state of the cooldown timer.
			Color targetColor = staminaColor;
			if (handler.cooldown)
				targetColor = staminaRegenColor;
			if (bar_firePower.color != targetColor) {
				bar_firePower.color = Color.Lerp(bar_firePower.color, targetColor, lerpSpeed * Time.deltaTime);
			}

			// Update HUD bars.
			bar_firePower = UpdateBar(bar_firePower, handler.firePower, handler.maxFirePower);
			bar_powerup = UpdateBar(bar_powerup, handler.powerupCounter, handler.GetPowerupDuration());

			// The rest of the HUD elements don't need freaky lerping or smoothing.
			if ((int)handler.powerup != activeIcon) {
				activeIcon = (int)handler.powerup;
				img_icon.sprite = icons[activeIcon];
			}
			text_gameTime.text = Mathf.RoundToInt(handler.gameTime).ToString();
			text_ability.text = ToolBox.Capitalize(handler.powerup.ToString());

		}

	}

	private Image GetPanel(string name) {
		return transform.Find("Panel_" + name).GetComponent<Image>();
	}

	private Image GetImage(Image panel, string name) {
		return panel.transform.Find("Image_" + name).GetComponent<Image>();
	}

	private Text GetText(Image panel, string name) {
		return panel.transform.Find("Text_" + name).GetComponent<Text>();
	}

	// Due to the way Unity's "filled" GUI sprites work, we need to adjust their scale every time we want to update their value.
	private Image UpdateBar(Image bar, float val, float maxVal) {

		// A negative value or a non-positive maximum gives an empty bar rather than a division by
		// zero, e.g. a powerup duration of 0 yields 0 instead of NaN.
		float fillAmount = val >= 0.0f && maxVal > 0.0f ? val / maxVal : 0.0f;
		bar.fillAmount = fillAmount;

		// Show bars while they are below 100%, shrink them away once they are full.
		if (bar.fillAmount < 1.0f && bar.transform.localScale != Vector3.one) {
			bar.transform.localScale = Vector3.one;
		} else if (bar.fillAmount >= 1.0f && bar.transform.localScale != Vector3.zero) {
			bar.transform.localScale = ToolBox.LerpVector(bar.transform.localScale, Vector3.zero, lerpSpeed);
		}

		return bar;

	}

	public void ActivatePauseMenu() {

		// The menu state follows whatever PauseGame returns, so calling this again toggles the
		// menu off.
		isMenuActive = LevelManager.PauseGame();

		if (isMenuActive) {
			Debug.Log("Pausing");
			panel_menu.rectTransform.localScale = Vector3.one;
		} else {
			panel_menu.rectTransform.localScale = Vector3.zero;
		}

		// Audio is muted while the menu is open and restored when it closes.
		Camera.main.GetComponent<AudioListener>().enabled = !isMenuActive;

		UpdateInteraction();

	}

	private void UpdateInteraction() {

		// Only the first interactable component found on each direct child is toggled, so nested
		// controls are left unchanged.
		for (int i = 0; i < panel_menu.transform.childCount; i++) {

			Transform child = panel_menu.transform.GetChild(i);

			// Check the type of UI child currently being checked. If it's inactive, disable interactions.
			if (child.GetComponent<Button>() != null)
				child.GetComponent<Button>().interactable = isMenuActive;
			else if (child.GetComponent<Slider>() != null)
				child.GetComponent<Slider>().interactable = isMenuActive;
			else if (child.GetComponent<Dropdown>() != null)
				child.GetComponent<Dropdown>().interactable = isMenuActive;
			else if (child.GetComponent<Toggle>() != null)
				child.GetComponent<Toggle>().interactable = isMenuActive;

		}

	}

	public void ActivateOption(string option) {

		switch (option) {
			
			case ("Resume"):
				ActivatePauseMenu();
				break;

			case ("Exit"):
				LevelManager.QuitApplication();
				break;

			default:
				Debug.LogError("Invalid menu option.");
				break;

		}

	}
}
