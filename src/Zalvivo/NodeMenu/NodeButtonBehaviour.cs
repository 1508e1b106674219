/*
 * Drives one level node on a map: its colours, its click-to-load, its star icons and the gates
 * those stars are sent to. Setup comes through Messenger events. NNodeMapLoaded supplies the
 * pools, gates and animator; NSetupComplete supplies the save data; NEnterPanel for the menu
 * re-reads the score, spawns new stars and animates them to gates. The node has three states.
 * Closed ignores clicks. Open is unplayed, and Complete means a score above zero.
 */
namespace Zalvivo.NodeMenu
{
	using System.Linq;
	using Helpers;
	using SollaVik;
	using TMPro;
	using Managers;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.Events;
	using UnityEngine.UI;
	using Utils;

	public class NodeButtonBehaviour : MonoBehaviour, IPointerClickHandler {

		// Variables
		[global::Utils.StringList("GetLevelIDs")]
		[SerializeField] string level;
		[SerializeField] bool defaultToOpen;
		[SerializeField] bool isPuzzle;
		[SerializeField] private Transform puzzleParent;


		// Stars
		int numStars = 0;
		[SerializeField] float starsDistance = 1.0f;
		[SerializeField, Range(0, 360)] float starsAngle = 15.0f;

		// Dependencies
		[SerializeField] TextMeshPro levelText;
		[SerializeField] SpriteRenderer button;
		[SerializeField] NodeMapColors colors;
		[SerializeField] NodePaths powerLines;
		[SerializeField] UnityEvent onCompleteNode;

		// Dependencies gotten from messages
		NodeMapPools pools;
		NodeMapGates gates;
		NodeStarAnim anim;

		// Storage
		NodeState state;
		CLoadLevel mLoadLevel;
		NGUIButtonClick mClickSound;
		GameObject[] stars;
		NodeGateBehaviour[] gateTargets;
		SaveDataManager saveData;

		Color32 curColor;
		int curScore;

		// Unity calls
		void Awake() {
			Messenger.AddListener<NNodeMapLoaded>(OnNodeMapLoaded);
			Messenger.AddListener<NEnterPanel>(OnEnterPanel);
			Messenger.AddListener<NSetupComplete>(OnSetupComplete);

			// The load command and click sound are made once and reused for every dispatch; only
			// levelName is set before each send.
			mLoadLevel = new CLoadLevel("");
			mClickSound = new NGUIButtonClick();

			powerLines.Init();

			levelText.text = LevelHelper.GetNumber(level).ToString();
			numStars = 0;

			stars = new GameObject[3];
			gateTargets = new NodeGateBehaviour[3];

			if (defaultToOpen) {
				state = NodeState.Open;
				button.color = colors.nodeActive;
				levelText.color = colors.labelActive;
			}
			else {
				state = NodeState.Closed;
				button.color = colors.nodeDeactive;
				levelText.color = colors.labelDeactive;
			}

			curColor = colors.nodeDeactive;
			powerLines.Disable(colors.nodeDeactive);
		}


		private void Start() {
			

		}

		void Update() {
			// Power lines animate only on a completed node with a non-zero score.
			if (state != NodeState.Complete || curScore == 0) return;

			powerLines.Animate();
		}

		// Button stuff
		public void OnPointerClick(PointerEventData eventData) {
			// The click sound plays even on a closed node; only the level load is blocked.
			Messenger.Dispatch(mClickSound);

			if (state == NodeState.Closed) return;

			mLoadLevel.levelName = level;
			Messenger.Dispatch(mLoadLevel);
		}

		public void OpenNode() {
			this.state = NodeState.Open;
			// A positive score promotes the node straight to Complete; otherwise it stays Open and
			// shows the unplayed colours.
			this.curScore = GetScoreForLevel();
			if (this.curScore > 0) {
				this.state = NodeState.Complete;
				this.curColor = this.colors.nodeActive;
				this.powerLines.Enable(this.colors.nodeActive);
			}
			this.SetColors(this.state);
		}


		private string[] GetLevelIDs() {
			return Resources.LoadAll<TextAsset>("Levels").Select(x => x.name).ToArray();
		}

		// Logic
		void OnSetupComplete(NSetupComplete setup) {
			saveData = setup.modules.saveData;
			// When no save data is set, GetScoreForLevel returns -1, so nothing is spawned and the
			// node is not completed.
			curScore = GetScoreForLevel();

			if (curScore > 0) {
				onCompleteNode.Invoke();
			}

			int spawned = SpawnStars(curScore);
			if (spawned > 0) {
				this.state = NodeState.Complete;
				this.curColor = this.colors.nodeActive;
				this.powerLines.Enable(this.colors.nodeActive);
			}
			this.SetColors(this.state);
		}

		void OnNodeMapLoaded(NNodeMapLoaded nmap) {
			pools = nmap.pools;
			gates = nmap.gates;
			anim = nmap.anim;

			if (isPuzzle) {
				pools.SpawnPuzzle(puzzleParent);
			}
		}

		void OnEnterPanel(NEnterPanel panel) {
			if (panel.type != UI.UIPanelType.MENU)
				return;

			curScore = GetScoreForLevel();

			int spawned = SpawnStars(curScore);
			int gateStars = 1;
			int j = 0;
			// For each new star, take the next gate. If that gate cannot take `gateStars` more
			// stars, advance to the following gate, reset the count to 1 and try that gate once.
			// `j` counts the gate targets filled, and gateTargets has three slots.
			for (int i = 0; i < spawned; i++) {
				NodeGateBehaviour gate = null;
				if (gates.GetNextGate(out gate)) {
					if (gate.CanAddStars(gateStars)) {
						gateTargets[j] = gate;
						gateStars++;
						j++;
					}
					else {
						gates.UpdateCurGate();
						gateStars = 1;
						if (gates.GetNextGate(out gate)) {
							if (gate.CanAddStars(gateStars)) {
								gateTargets[j] = gate;
								gateStars++;
								j++;
							}
						}
					}
				}
			}

			anim.AnimateStars(transform.position, gateTargets, j);

			if (curScore > 0) {
				this.state = NodeState.Complete;
				this.curColor = this.colors.nodeActive;
				this.powerLines.Enable(this.colors.nodeActive);
				this.onCompleteNode.Invoke();
			}

			this.SetColors(this.state);
		}

		/// <summary>
		/// Spawns only the stars the score adds beyond those already shown, then re-spaces every
		/// star on an arc centred on the node. With starsAngle 15 and three stars, start is (2 ×
		/// 15) × -0.5 = -15 and the angles are 0, 15 and 30. The stars array has three slots, so
		/// the score must not exceed three.
		/// </summary>
		int SpawnStars(int score) {
			int next = 0;
			int curStars = numStars;
			if (score > curStars)
				next = score - curStars;

			for (int i = 0; i < next; i++) {
				stars[numStars + i] = pools.SpawnStar(transform);
			}

			if (next > 0) {
				curStars += next;
				float start = ((curStars - 1) * starsAngle) * -0.5f;

				for (int i = 0; i < curStars; i++) {
					float angle = starsAngle * i;

					stars[i].transform.localPosition = CircleUtil.GetCoord(angle, start, starsDistance);
				}
			}

			numStars += next;
			return next;
		}

		void SetColors(NodeState nodeState) {
			switch (nodeState) {
				case NodeState.Open:
					button.color = colors.nodeUnplayed;
					levelText.color = colors.labelUnplayed;
					break;
				case NodeState.Complete:
					button.color = colors.nodeActive;
					levelText.color = colors.labelActive;
					break;
			}
		}

		int GetScoreForLevel() {
			// -1 means the save data is not yet known; SpawnStars treats it like zero stars.
			if (saveData == null)
				return -1;

			return SaveDataManager.GetLevelScore(level).best.stars;
		}

		void OnDrawGizmos() {
			if (isPuzzle) {
				Gizmos.DrawIcon(puzzleParent.position, "PuzzlePiece.png", true);
			}

			if (defaultToOpen) {
				Gizmos.DrawIcon(transform.position + Vector3.up * 1.5f, "DefaultToOpen.png", true);
			}

		}

		public Color32 GetColor() {
			return curColor;
		}
	}
}
