	/// <summary>
	/// Holds one value together with its row and column position.
	/// </summary>
	internal class Element
	{
		public int row;
		public int col;
		public double value;

		public Element(int r, int c, double v) 
		{
			row = r;
			col = c ;
			value = v;
		}



	}
