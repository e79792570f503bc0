/*
 * Thresholds a gray image with OpenCV: threshold, maximum and method come from three parameter
 * ports that are seeded with defaults, drawn in order on the node's left side, and fall back to
 * the same defaults in Work when a token carries no value.
 */
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.CvEnum;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV{
	[NodeInfo("cvThreshold", "OpenCV","Bildet den Schwellwert für ein Bild.")]
	public class NcvThreshold: VisualNode{

		/// <summary>
		/// With these defaults and binary mode a pixel above 0.5 becomes 1 and any other becomes 0,
		/// so on a byte image 0 stays 0 and every value from 1 upward becomes 1.
		/// </summary>
		private const double THRESH_DEF = 0.5;	//Schwellwert default
		private const double MAX_DEF = 1;			//Maximalwert default
		private const THRESH METHOD_DEF = THRESH.CV_THRESH_BINARY; //Mithode default

		readonly InPort
			iP,			//Eingangsbild
			threshIP,	//Schwellwert
			maxIP,		//Maximalwert
			methodIP;	//Schwellwert-Methode
		readonly OutPort
			oP;

		static NcvThreshold(){
			ImageConverter.Initialize();
		}

		public NcvThreshold():base(true,false){
			iP = new InPort (this,"img",ImageTypeHelper.grayTypes);
			threshIP = new InPort (this,"thresh",typeof(double));
			maxIP = new InPort (this,"max",typeof(double));
			methodIP = new InPort (this,"method",typeof(Emgu.CV.CvEnum.THRESH));

			oP = new OutPort (this, "result", iP);

			AttachExtension (new InPortPersistenceExt ());
		}

		public override void OnInitPortDefaults(){
			base.OnInitPortDefaults ();

			// Seeds each parameter port with a valid token, so every parameter starts out valid
			// even when nothing is connected.
			threshIP.UpdateToken (new Token(THRESH_DEF, TokenState.Valid));
			maxIP.UpdateToken (new Token(MAX_DEF, TokenState.Valid));
			methodIP.UpdateToken (new Token(METHOD_DEF, TokenState.Valid));
		}

		protected override void InitVisualization (SoltaNor.Ext.Visual.NodeVisualization nVis)
		{
			base.InitVisualization (nVis);

			// Stacks the three parameter ports on the left edge at positions 0, 1 and 2.
			threshIP.AttachExtension (new PortVisualization(PortOrientation.LEFT,0));
			maxIP.AttachExtension (new PortVisualization(PortOrientation.LEFT,1));
			methodIP.AttachExtension (new PortVisualization(PortOrientation.LEFT,2));
		}
		public override void Work(TokenSet ts){
			// Nothing is excluded here, so the parameter ports count toward this lowest state as
			// well as the image.
			TokenState state = ts.MinTokenState;

			IImage image = ts[iP].GetValue<IImage>(null);
			double thresh = ts[threshIP].GetValue<double>(THRESH_DEF);
			double max = ts[maxIP].GetValue<double>(MAX_DEF);
			THRESH method = ts[methodIP].GetValue<THRESH>(METHOD_DEF);

			// Work goes ahead only if the lowest input state is not NotSet and an image is
			// present; otherwise the output is marked not set.
			if(state != TokenState.NotSet && image != null){

				IImage threshImage = ImageTypeHelper.CreateImage(image);
				CvInvoke.cvThreshold (image.Ptr, threshImage.Ptr, thresh, max, method);

				oP.UpdateToken (threshImage, state, ts.StreamOfSet, ts.IndexOfSet);
			}else{
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
			}
		}
	}
}
