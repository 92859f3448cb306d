/*
 * A Windows Forms dialog that shows a week as a grid of 7 days by 12 clickable slot panels and
 * edits a RecordingSchedule's flat Slots array. The constructor builds the grid, then copies each
 * schedule value into the ScheduleCell tag of its panel. Clicks toggle the tag and the panel
 * colour. Only OK writes the tags back into Slots, so Cancel or any other close leaves the
 * schedule unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace StreamRecorders2
{
	public class ScheduleForm : Form
	{
		private const int DaysCount = 7;

		/// <summary>
		/// Each slot covers two hours, so 12 slots span a day; slot s covers hours 2s to 2s+2, so
		/// s=3 is labelled "06-08".
		/// </summary>
		private const int SlotsPerDay = 12; // 12 slots × 2-hour slots

		private readonly RecordingSchedule schedule;

		private IContainer components = null;
		private TableLayoutPanel tableSchedule;
		private Button btnCancel;
		private Button btnOk;

		/// <summary>
		/// Indexed [day, slot], this holds the same panels placed in the table, so LoadSchedule and
		/// SaveSchedule can reach them without searching the controls.
		/// </summary>
		private readonly Panel[,] slotPanels = new Panel[DaysCount, SlotsPerDay];

		private Font dayFont;

		public ScheduleForm(RecordingSchedule schedule)
		{
			this.InitializeComponent();
			this.Text = "Recording schedule";
			this.schedule = schedule;
			this.CreateGrid();
			this.LoadSchedule();
		}

		private void CreateGrid()
		{
			string[] days = { "Mon", "Tue", "Wed", "Thur", "Fri", "Sat", "Sun" };
			this.dayFont = new Font(this.Font, FontStyle.Bold);

			for(int d = 0; d < DaysCount; d++)
			{
				Label label = new Label
				{
					Text = days[d],
					Dock = DockStyle.Fill,
					TextAlign = ContentAlignment.MiddleCenter,
					Font = this.dayFont
				};

				// Column 0 and row 0 hold the headers, so day d goes in column d+1.
				this.tableSchedule.Controls.Add(label, d + 1, 0);
			}

			for(int s = 0; s < SlotsPerDay; s++)
			{
				Label label = new Label
				{
					Text = $"{s * 2:00}-{(s + 1) * 2:00}",
					Dock = DockStyle.Fill,
					TextAlign = ContentAlignment.MiddleCenter
				};

				this.tableSchedule.Controls.Add(label, 0, s + 1);
			}

			for(int d = 0; d < DaysCount; d++)
			{
				for(int s = 0; s < SlotsPerDay; s++)
				{
					Panel panel = new Panel
					{
						Dock = DockStyle.Fill,
						Margin = new Padding(2),
						BackColor = Color.White,
						BorderStyle = BorderStyle.FixedSingle,
						Cursor = Cursors.Hand,

						Tag = new ScheduleCell
						{
							Day = d,
							Slot = s,
							Enabled = false
						}
					};

					panel.Click += this.Slot_Click;

					this.slotPanels[d, s] = panel;

					this.tableSchedule.Controls.Add(
						panel,
						d + 1,
						s + 1
					);
				}
			}
		}

		private void Slot_Click(object sender, EventArgs e)
		{
			Panel panel = (Panel)sender;

			ScheduleCell cell = (ScheduleCell)panel.Tag;

			cell.Enabled = !cell.Enabled;

			panel.BackColor = cell.Enabled ? Color.LimeGreen : Color.White;
		}

		private void LoadSchedule()
		{
			for(int d = 0; d < DaysCount; d++)
			{
				for(int s = 0; s < SlotsPerDay; s++)
				{
					Panel panel = this.slotPanels[d, s];
					ScheduleCell cell = (ScheduleCell)panel.Tag;

					// Slots is flat and day-major: index = d*12+s, so Tuesday 04-06 (d=1, s=2)
					// reads index 14, and Slots must hold at least 84 entries.
					bool enabled = this.schedule.Slots[d * SlotsPerDay + s];

					cell.Enabled = enabled;

					panel.BackColor = enabled ? Color.LimeGreen : Color.White;
				}
			}
		}

		private void SaveSchedule()
		{
			for(int d = 0; d < DaysCount; d++)
			{
				for(int s = 0; s < SlotsPerDay; s++)
				{
					ScheduleCell cell = (ScheduleCell)this.slotPanels[d, s].Tag;
					this.schedule.Slots[d * SlotsPerDay + s] = cell.Enabled;
				}
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;

			this.Close();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			this.SaveSchedule();

			this.DialogResult = DialogResult.OK;

			this.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
			if(disposing)
			{
				// CreateGrid creates dayFont and every day label shares it, so the form disposes
				// it once here.
				this.dayFont?.Dispose();
			}
		}

		private void InitializeComponent()
		{
			this.tableSchedule = new System.Windows.Forms.TableLayoutPanel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// tableSchedule
			// 
			this.tableSchedule.ColumnCount = 8;
			this.tableSchedule.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 46.875F));
			this.tableSchedule.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 53.125F));
			this.tableSchedule.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 92F));
			this.tableSchedule.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 96F));
			this.tableSchedule.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 98F));
			this.tableSchedule.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 103F));
			this.tableSchedule.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableSchedule.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 99F));
			this.tableSchedule.Location = new System.Drawing.Point(1, 3);
			this.tableSchedule.Name = "tableSchedule";
			this.tableSchedule.RowCount = 13;
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 46.666668F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 53.333332F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 44F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 46F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 43F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 41F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.tableSchedule.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.tableSchedule.Size = new System.Drawing.Size(756, 551);
			this.tableSchedule.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(668, 560);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(587, 560);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "Ok";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// ScheduleForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(760, 595);
			this.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.tableSchedule);
			this.Name = "ScheduleForm";
			this.Text = "ScheduleForm";
			this.ResumeLayout(false);
		}
	}
}
