using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace adim1
{
	/// <summary>
	/// Group box that draws a pulse signal diagram.
	/// </summary>
	public class adim1 : System.Windows.Forms.GroupBox
	{
		private System.ComponentModel.IContainer components = null;
		private int step;
		private int start;
		private int en;
		public adim1()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public int Step
		{
			get
			{
				return step;
			}
			// Each setter repaints so the diagram follows the new value.
			set
			{
				step=value;
				this.Invalidate();
			}
		}

		public int Start
		{
			get
			{
				return start;
			}
			set
			{
				start=value;
				this.Invalidate();
			}
		}

		public int En
		{
			get
			{
				return en;
			}
			set
			{
				en=value;
				this.Invalidate();
			}
		}
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
			int lineX;
			int highY;
			int endX=0;
			int endY=0;
			Point p1=new Point(20,80);
			lineX=p1.X+45;
			// highY is 25, 55 px above the baseline at y=80; the final drop uses the same 55.
			highY=p1.Y-55;
			Pen p=new Pen(Color.Blue,1);
			// Only en equal to 1 draws the signal; any other value draws a flat 40 px line.
			if(en==1)
			{
				// Any start value other than 1 falls low again after the pulses.
				if(start==1)
				{					
					pe.Graphics.DrawLine(p,p1.X,p1.Y,(p1.X+10),p1.Y);
					pe.Graphics.DrawLine(p,(p1.X+10),p1.Y,(p1.X+10),highY);
					pe.Graphics.DrawLine(p,(p1.X+10),highY,lineX,highY);


					// Each pass also moves lineX by 4, so pulse i starts 8*i px right of the
					// first, with a 4 px low then a 4 px high. With step=3 and lineX starting at
					// 65, the trace ends at endX=89, that is 65+8*step.
					for(int i=0 ; i<step ; i++)
					{
						pe.Graphics.DrawLine(p,lineX+(i*4),highY,lineX+(i*4),p1.Y);
						pe.Graphics.DrawLine(p,lineX+(i*4),p1.Y,lineX+((i+1)*4),p1.Y);
						pe.Graphics.DrawLine(p,lineX+((i+1)*4),p1.Y,lineX+((i+1)*4),highY);
						pe.Graphics.DrawLine(p,lineX+((i+1)*4),highY,lineX+((i+2)*4),highY);	
						endX=lineX+((i+2)*4);
						endY=highY;
						lineX=lineX+4;
						
					}
				}
				else
				{
					pe.Graphics.DrawLine(p,p1.X,p1.Y,(p1.X+10),p1.Y);
					pe.Graphics.DrawLine(p,(p1.X+10),p1.Y,(p1.X+10),highY);
					pe.Graphics.DrawLine(p,(p1.X+10),highY,lineX,highY);

					for(int i=0 ; i<step ; i++)
					{
						pe.Graphics.DrawLine(p,lineX+(i*4),highY,lineX+(i*4),p1.Y);
						pe.Graphics.DrawLine(p,lineX+(i*4),p1.Y,lineX+((i+1)*4),p1.Y);
						pe.Graphics.DrawLine(p,lineX+((i+1)*4),p1.Y,lineX+((i+1)*4),highY);
						pe.Graphics.DrawLine(p,lineX+((i+1)*4),highY,lineX+((i+2)*4),highY);	
						endX=lineX+((i+2)*4);
						endY=highY;
						lineX=lineX+4;
					}
					if(en==1)
					{
						// endX and endY are set only by the loop, so with step 0 or below the
						// drop starts from the unshifted lineX.
						if(step>0)
						{
							pe.Graphics.DrawLine(p,endX,endY,endX+15,endY);
							pe.Graphics.DrawLine(p,endX+15,endY,endX+15,endY+55);
							pe.Graphics.DrawLine(p,endX+15,endY+55,endX+45,endY+55);
						}
						else
						{
							pe.Graphics.DrawLine(p,lineX,highY,lineX,highY+55);
							pe.Graphics.DrawLine(p,lineX,highY+55,lineX+30,highY+55);
						}
					}
				}
			}
			else
				pe.Graphics.DrawLine(p,p1.X,p1.Y,(p1.X+40),p1.Y);

			p.Dispose();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}

}
