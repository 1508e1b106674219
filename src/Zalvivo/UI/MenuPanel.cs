/*
 * Builds the level-select menu from messenger events. Default data toggles optional buttons, and
 * setup completion creates grids of level buttons from the save data's level list. After setup,
 * each Show recomputes the star total from saved best scores, locks grids past the unlocked group
 * count, and fills an info box with the next group's cost. If that Show raises the unlocked group
 * count, a coroutine scrolls to the newest group and plays a staggered unlock animation.
 * OnSetupComplete reads defaults, so NDefaultDataLoaded must be handled first.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalvivo.Data;
using Zalvivo.UI;
using Zalvivo.Managers;
using Zalvivo;
using System.Collections;
using SollaVik;
using System.Collections.Generic;
using System.Text;

namespace Zalvivo.UI
{
	public class MenuPanel : UIPanel
	{
		public GameObject gridPrefab;
		public LoadLevelButton levelPrefab;
		public Transform gridContainer;

		public RectTransform lockedInfoBox;
		public Text lockedInfoText;
		/// <summary>
		/// Sum of best-score stars over all built buttons; Show compares it before and after
		/// recomputing to detect a newly opened group.
		/// </summary>
		[HideInInspector]
		public int totalStars;
		public Text totalStarsText;
		public RectTransform starCounter;

		public RectTransform languageButton;
		public RectTransform facebookButton;
		public RectTransform highscoreButton;
		public RectTransform achievementsButton;

		public SplashPanel splashPanel;
		public ScrollRect scrollView;
		public GameObject unlockAnimation;
		/// <summary>
		/// Used both to fill grids and to map a grid index to its button range.
		/// </summary>
		public int levelsPerGrid = 4;

		public Button zalvivoAd;

		public RectTransform scrollContent;

		private List<LoadLevelButton> levelButtons;
		List<GameObject> gridGroups;

		/// <summary>
		/// Filled by the Loc.Get callback in Start; GetLockedInfoText substitutes [X] and [Y] in
		/// each word.
		/// </summary>
		private string[] lockedString;
		/// <summary>
		/// Until OnSetupComplete sets this there are no buttons or modules, so Show skips score
		/// updates.
		/// </summary>
		private bool didSetup;
		public ModuleRefs modules;
		private StringBuilder lockedSB;
		private Data.DefaultData defaults;


		private void Awake()
		{
			gridGroups = new List<GameObject>(20);
			levelButtons = new List<LoadLevelButton>(50);

			Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
			Messenger.AddListener<NDefaultDataLoaded>(OnDefaultsLoaded);
			Messenger.AddListener<NSetupComplete>(OnSetupComplete);
			Messenger.AddListener<CScrollMainMenu>(OnScrollMenu);
		}

		private void Start()
		{
			unlockAnimation.SetActive(false);

			if (!splashPanel.didSplash)
				splashPanel.Show();

			StartPush();

			lockedSB = new StringBuilder();
			// Until this callback runs, lockedString stays null.
			Loc.Get(1009, str => {
				lockedString = str.Split(' ');
			});
		}

		public static void StartPush()
		{
		}

		public override void Show()
		{
			BackButtonManager.state = BackButtonManager.State.MENU;

			base.Show();

			if (!didSetup)
				return;

			if (!defaults.unlockLevelsWithProgression)
				return;

			// The animation plays only when the new total moves getUnlockedGroups past the old
			// total's value, not on every star gained.
			int prevStars = totalStars;
			UpdateLevelButtonScores();
			int newStars = this.totalStars;

			if (SaveDataManager.getUnlockedGroups(prevStars) < SaveDataManager.getUnlockedGroups(newStars))
			{
				D.Log("SHOW ANIMATION FOR UNLOCKING LEVELS!!!!");
				// Started by name, so the coroutine method must keep the name UnlockLevels.
				StartCoroutine("UnlockLevels");
			}
		}

		private void OnScrollMenu(CScrollMainMenu msg)
		{
			if (scrollContent == null)
				return;

			scrollContent.anchoredPosition = msg.position;
		}

		private void OnDefaultsLoaded(NDefaultDataLoaded msg)
		{
			// Stored for OnSetupComplete and Show, which both dereference it.
			defaults = msg.data;

			if (!defaults.unlockLevelsWithProgression)
			{
				lockedInfoBox.gameObject.SetActive(false);
				starCounter.gameObject.SetActive(false);
			}

			// The language button appears only when no language override is configured.
			languageButton.gameObject.SetActive(defaults.languageOverride == SystemLanguage.Unknown);

			highscoreButton.gameObject.SetActive(defaults.enableSocialServices);
			facebookButton.gameObject.SetActive(defaults.enableSocialServices);
			achievementsButton.gameObject.SetActive(defaults.enableSocialServices);
		}


		IEnumerator UnlockLevels()
		{
			// includeInactive finds the particle systems while unlockAnimation is still inactive
			// from Start.
			var ps = unlockAnimation.GetComponentsInChildren<ParticleSystem>(true);

			int unlockedGrids = SaveDataManager.getUnlockedGroups(totalStars);
			// UpdateLevelButtonScores treats grids 0 through unlockedGrids as open, so this is the
			// newest open grid; the index must stay below gridGroups.Count.
			Transform lastUnlocked = gridGroups.ToArray()[unlockedGrids].transform;
			var buttons = lastUnlocked.GetComponentsInChildren<LoadLevelButton>();

			SnapTo(lastUnlocked.GetComponent<RectTransform>());

			// Show has already unlocked these buttons, so they are reset to locked to replay the
			// transition.
			foreach (var button in buttons)
			{
				button.activeButton.SetActive(false);
				button.lockedButton.SetActive(true);
			}

			// Each button takes 0.1 s before swapping plus 0.3 s after, so a grid of 4 takes about
			// 1.6 s; sequence runs 0, 1, 2, 3.
			int sequence = 0;
			foreach (var button in buttons)
			{
				unlockAnimation.SetActive(true);
				SetUnlockAnimationTo(button.gameObject);
				foreach (var p in ps)
				{
					p.Play();
				}

				Messenger.Dispatch(new NUnlockLevelButton() { sequence = sequence });
				yield return new WaitForSeconds(0.1f);

				button.lockedButton.SetActive(false);
				button.activeButton.SetActive(true);

				yield return new WaitForSeconds(0.3f);

				sequence++;
			}

			yield return null;
		}

		void SetUnlockAnimationTo(GameObject go)
		{
			// GetComponentInChildren checks the object itself first, so the button's own
			// RectTransform is normally returned.
			var buttonRT = go.GetComponentInChildren<RectTransform>();

			if (buttonRT != null)
			{
				SetUnlockAnimationTo(buttonRT);
			}
			else
			{
				D.Warn("No recttransform found in " + go);
			}
		}

		void SetUnlockAnimationTo(RectTransform target)
		{
			// GetWorldCorners orders bottom-left, top-left, top-right, bottom-right, so averaging
			// corners 1 and 3 gives the center; z 20 is the depth from the camera for
			// ScreenToWorldPoint.
			Vector3[] corners = new Vector3[4];
			target.GetWorldCorners(corners);

			Vector3 position = new Vector3(
				(corners[1].x + corners[3].x) / 2f,
				(corners[1].y + corners[3].y) / 2f,
				20f);

			unlockAnimation.transform.position = Camera.main.ScreenToWorldPoint(position);
		}

		private void OnSetupComplete(NSetupComplete msg)
		{
			didSetup = true;
			modules = msg.modules;

			levelPrefab.gameObject.SetActive(false);
			gridGroups.Clear();


			var levelList = modules.saveData.LevelList;
			// A cap of 0 or less keeps all levels; cap 10 with 30 levels gives 10, cap 50 gives
			// 30.
			int levelsToDistribute = defaults.playableLevelsCap <= 0 ? levelList.Count : Mathf.Min(defaults.playableLevelsCap, levelList.Count);

			levelButtons.Capacity = levelsToDistribute;
			// For example, 10 levels at 4 per grid gives ceil(2.5) = 3 grids, the last holding 2
			// buttons.
			int numGroups = Mathf.CeilToInt((float)levelsToDistribute / levelsPerGrid);

			int iLevel = 0;

			for (int iGroup = 0; iGroup < numGroups; iGroup++)
			{
				var newGrid = GOAssembler.Instantiate(gridPrefab).SetParent(gridContainer, false).gameObject;
				gridGroups.Add(newGrid);

				// iLevel carries across groups, so each level lands in exactly one grid.
				for (int i = 0; i < levelsPerGrid && iLevel < levelsToDistribute; i++, iLevel++)
				{
					string levelName = levelList[iLevel].fileName;

					int levelNumber;
					// The two digits after the world give the shown level number; a name that
					// doesn't parse stops setup, leaving only the grids and buttons built so far.
					if (!Int32.TryParse(levelName.Substring(3, 2), out levelNumber))
					{
						D.Err("Error in loading level list");
						return;
					}
					LoadLevelButton levelButton = Instantiate(levelPrefab);

					// levelName is declared inside the loop, so each listener captures its own
					// name.
					levelButton.button.onClick.AddListener(() => {
						Messenger.Dispatch(new NGUIButtonClick());
						Messenger.Dispatch(new CLoadLevel(levelName));
					});

					levelButton.levelNumber.text = levelNumber.ToString();
					levelButton.levelName = levelName;
					levelButtons.Add(levelButton);

					levelButton.button.interactable = true;
					levelButton.activeButton.SetActive(true);
					levelButton.lockedButton.SetActive(false);
					// Stars stay hidden until UpdateLevelButtonScores sets them, which here runs
					// only with progression unlocking on.
					foreach (var star in levelButton.scoreImages)
					{
						star.active.gameObject.SetActive(false);
						star.inactive.gameObject.SetActive(false);
					}

					levelButton.gameObject.SetActive(true); 
					levelButton.transform.SetParent(newGrid.transform, false);
				}

				newGrid.SetActive(true);
			}

			if (defaults.unlockLevelsWithProgression)
				UpdateLevelButtonScores();
		}

		private void OnLevelLoaded(NLevelLoaded msg)
		{
			// Any loaded level makes the menu request the DEFAULT panel type.
			Messenger.Dispatch(new CShowPanel(null, UIPanelType.DEFAULT));
		}

		private void UpdateLevelButtonScores()
		{
			// Reset so repeated calls don't accumulate.
			totalStars = 0;

			foreach (var b in levelButtons)
			{
				var levelScore = SaveDataManager.GetLevelScore(b.levelName);

				totalStars += levelScore.best.stars;

				for (int i = 0; i < b.scoreImages.Length; i++)
				{
					var star = b.scoreImages[i];
					// With a best of 2 stars and three images, images 0 and 1 show active and
					// image 2 inactive.
					star.active.gameObject.SetActive(i < levelScore.best.stars);
					star.inactive.gameObject.SetActive(i >= levelScore.best.stars);
				}
			}

			totalStarsText.text = totalStars.ToString();

			var grids = gridGroups.ToArray();
			var lvlButtons = levelButtons.ToArray();

			// With the box first, the last open grid's index k is read below; moving the box to k
			// then shifts that grid to k-1, so the box lands just after it.
			lockedInfoBox.SetSiblingIndex(0);
			int lockedInfoIndex = 0;

			int unlockedGrids = SaveDataManager.getUnlockedGroups(totalStars);
			// With unlockedGrids 1 and 4 per grid, 8 levels count as opened.
			modules.saveData.numOpenedLevels = (unlockedGrids + 1) * levelsPerGrid;
			for (int grid = 0; grid < grids.Length; grid++)
			{
				// With unlockedGrids 1, grids 0 and 1 are open and grid 2 onward are locked.
				bool isLocked = unlockedGrids < grid;

				if (!isLocked)
				{
					lockedInfoIndex = grids[grid].GetComponent<RectTransform>().GetSiblingIndex();	
				}

				// The ad button appears once the third grid is open; nothing here hides it again.
				if (grid == 2 && !isLocked)
				{
					zalvivoAd.gameObject.SetActive(true);
				}

				// Grid 2 at 4 per grid covers buttons 8 to 11, stopping early if the last grid is
				// short.
				for (int iLvl = grid * levelsPerGrid; iLvl < grid * levelsPerGrid + levelsPerGrid && iLvl < lvlButtons.Length; iLvl++)
				{
					var button = lvlButtons[iLvl];
					if (!isLocked)
					{
						button.activeButton.SetActive(true);
						button.button.interactable = true;
						button.lockedButton.SetActive(false);
					}
					else
					{
						button.activeButton.SetActive(false);
						button.button.interactable = false;
						button.lockedButton.SetActive(true);
					}
				}
			}

			if (!defaults.unlockLevelsWithProgression)
				return;

			// Once the last grid is open there is no further cost to show, so the box appears with
			// empty text.
			if (unlockedGrids >= gridGroups.Count - 1)
			{
				lockedInfoText.text = string.Empty;
				lockedInfoBox.gameObject.SetActive(true);
				lockedInfoBox.SetSiblingIndex(lockedInfoIndex);
				return;
			}
			else
			{
				// levelGroupCosts[unlockedGrids] is the next group's cost; with 7 stars and a cost
				// of 12, [X] becomes 7 and [Y] 12.
				lockedInfoText.text = GetLockedInfoText(totalStars, SaveDataManager.levelGroupCosts[unlockedGrids]);
				lockedInfoBox.gameObject.SetActive(true);
				lockedInfoBox.SetSiblingIndex(lockedInfoIndex);
			}
		}

		private string GetLockedInfoText(int x, int y)
		{
			// One builder is reused, so it is cleared first; each word is followed by a space,
			// leaving a trailing space.
			lockedSB.Remove(0, lockedSB.Length);
			foreach (var str in lockedString)
			{
				string inserted = str;
				inserted = inserted.Replace("[X]", x.ToString());
				inserted = inserted.Replace("[Y]", y.ToString());
				lockedSB.Append(inserted);
				lockedSB.Append(" ");
			}

			return lockedSB.ToString();
		}

		public void SnapTo(RectTransform target)
		{
			// Forces a layout pass so target.position reflects the current layout.
			Canvas.ForceUpdateCanvases();

			var pos = target.position;
			pos.y += Screen.height / 2;

			// Sets the content offset to the gap between the content's and the shifted target's
			// positions in the scroll view's local space.
			scrollView.content.anchoredPosition =
				(Vector2)scrollView.transform.InverseTransformPoint(scrollView.content.position)
				- (Vector2)scrollView.transform.InverseTransformPoint(pos);
		}
	}
}
