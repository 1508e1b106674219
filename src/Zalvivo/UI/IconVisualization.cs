/*
 * Fills an entity notification icon's progress bar each frame. Power-shortage icons show actual
 * over expected consumption; construction and breakdown icons show the repair job's progress from
 * the repairer given to Init. Colour and sprite setters push values to the linked images.
 */
namespace Zalvivo.UI
{
	using Behaviours.Entities;
	using Data;
	using Helpers;
	using Interfaces;
	using Managers;
	using UnityEngine.UI;
	using Math = System.Math;

	public class IconVisualization : UnityEngine.MonoBehaviour {
		public Image[] colorObjects;
		public Image icon;
		public Image progressBar;
		public EntityNotificationType type;
		public IGameEntityBehaviour entity;

		private EntityRepairer repairer;

		public void Init(EntityRepairer repairer) {
			this.repairer = repairer;
		}

		private void Update() {
			if (this.entity == null) {
				this.Progress = 0;
				return;
			}
			switch (this.type) {
				case EntityNotificationType.POWER_SHORTAGE:
					{
						float ratio = 0;
						if (EntityTypeHelper.HasTag(this.entity.Data.Type, EntityType.CONSUMER)) {
							if (EntityTypeHelper.HasTag(this.entity.Data.Type, EntityType.SWEDEN)) {
								SwedenBehaviour consumer = this.entity as SwedenBehaviour;
								// Zero expected consumption gives 0 instead of dividing;
								// consumption 10 with 5 actual gives 0.5.
								ratio = consumer.Data.Consumption == 0 ? 0 : consumer.ActualConsumption / consumer.Data.Consumption;
							}
							else {
								IConsumer consumer = this.entity as IConsumer;
								ratio = consumer.Data.Consumption == 0 ? 0 : consumer.ActualConsumption / consumer.Data.Consumption;
							}
						}
						this.Progress = ratio;
						break;
					}
				case EntityNotificationType.UNDER_CONSTRUCTION:
				case EntityNotificationType.BREAKDOWN: {
						RepairJob job = this.repairer.GetRepairJob(this.entity);
						// A missing repair job leaves the bar empty and logs an error on every
						// frame it stays missing.
						if (job == null) {
							this.Progress = 0;
							D.Err("Could not find any repair jobs for " + this.entity + ". Maybe missing enough workers?");
						}
						else {
							this.Progress = job.progress;
						}
						break;
					}
			}
		}

		public UnityEngine.Color Color {
			set {
				if (this.colorObjects.Length > 0) {
					foreach (Image image in this.colorObjects) {
						image.color = value;
					}
				}
			}
		}

		public float Progress {
			set {
				// Changes of 0.01 or less are skipped, so 0.505 over a fill of 0.5 leaves the bar
				// as is.
				if (this.progressBar != null && Math.Abs(this.progressBar.fillAmount - value) > 0.01f) {
					this.progressBar.fillAmount = value;
				}
			}
		}

		public UnityEngine.Sprite Sprite {
			set {
				if (this.icon != null) {
					this.icon.sprite = value;
				}
			}
		}
	}
}
