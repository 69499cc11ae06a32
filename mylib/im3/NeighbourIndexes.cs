/*
 * Precomputes, for each pixel of one image slice, the flat indexes into the image data of the
 * pixels in a window around it, so later lookups need no bounds arithmetic. The constructors hand
 * off to one of two init overloads: a rectangle with its own width and height, or a single width
 * used for both sides with a chosen shape. Windows are built for the first slice only. getWindow
 * and getValues shift a stored window by the start offset of the slice holding the requested
 * index, and getValues then reads pixel values from the image data. Positions outside the image
 * are stored as -1 unless trim is set, in which case they are dropped.
 */
using System;
using im3light;
using System.Collections;
namespace mylib.im3
{	
	public class NeighboorIndexes
	{
		/// <summary>
		/// One array per pixel of a slice, indexed by x + y*imgWidth; entries are flat indexes into
		/// the first slice, with -1 for out-of-image positions when trim is off.
		/// </summary>
		public int[][] indexes;
		
		private int imgWidth;
		private int imgHeight;
		private int imgDepth;
		private int imgSliceSize;
		
		private int windowWidth;
		private int windowHeight;
		private int windowDepth;
		
		/// <summary>
		/// Start index in img.Data of each slice: k*imgSliceSize for slice k.
		/// </summary>
		private int[] sliceOffset;
		
		private NeighbourhoodShape windowShape;
		
		public int width
		{ get{ return windowWidth; } }
		
		public int height
		{ get{ return windowHeight; } }
		
		public int depth
		{ get{ return windowDepth; } }
		
		public NeighbourhoodShape shape
		{ get{ return windowShape; } }
		
		//------------------------------------------------------------
		
		public NeighboorIndexes(Image3DStub img, int width, int height)
		{ init(img, width, height, false); }
		
		public NeighboorIndexes(Image3DStub img, int width, int height, bool trim)
		{ init(img, width, height, trim); }
		
		public NeighboorIndexes(Image3DStub img, int width, NeighbourhoodShape shape)
		{ init(img, width, shape, false); }
		
		public NeighboorIndexes(Image3DStub img, int width, NeighbourhoodShape shape, bool trim)
		{ init(img, width, shape, trim); }
		
		//------------------------------------------------------------
		public enum NeighbourhoodShape {rectangle, cross, circle}
		
		private void init(Image3DStub img, int width, int height, bool trim)
		{
			this.indexes = new int[img.Width*img.Height][];
			
			this.imgWidth = img.Width;
			this.imgHeight = img.Height;
			// The tables describe 2D slices only, so depth is fixed at 1 here and for the window.
			this.imgDepth = 1;
			this.imgSliceSize = imgWidth*imgHeight;
			// Rounds the slice count up, so a partial last slice still gets an offset; e.g. 250
			// values in 10x10 slices give 3 slices.
			this.sliceOffset = new int[(img.Data.Length + imgSliceSize - 1) / imgSliceSize];
			for(int k = 0; k < sliceOffset.Length; k++) { sliceOffset[k] = k*imgSliceSize; }
			this.windowWidth = width;
			this.windowHeight = height;
			this.windowDepth = 1;
			this.windowShape = NeighbourhoodShape.rectangle;
			
			// Half span of the window, which covers 2*half+1 columns: width 5 gives half 2 and
			// five columns, while an even width 4 gives half 1 and only three columns.
			int halfWidth = (int)Math.Ceiling((double)width / 2) - 1;
			int halfHeight = (int)Math.Ceiling((double)height / 2) - 1;
			
			int pos = 0;
			int cpos;
			
			ArrayList buffer;
			
			if(!trim)
			{
				for(int y = 0; y < img.Height; y++)
				{
					for(int x = 0; x < img.Width; x++)
					{
						buffer = new ArrayList();
					
						// Flat index of the window's top-left corner; it may be negative or wrap
						// across a row, but it is stored only when the bounds test passes. E.g.
						// image width 10, pixel (3,2) at pos 23 with half 1 gives 12.
						cpos = pos - halfHeight*img.Width - halfWidth;
					
						for(int y2 = y - halfHeight; y2 <= y + halfHeight; y2++)
						{
							for(int x2 = x - halfWidth; x2 <= x + halfWidth; x2++)
							{
								if(x2 < 0 || x2 >= img.Width || y2 < 0 || y2 >= img.Height)
								{ buffer.Add(-1); }
								else
								{ buffer.Add(cpos); }
							
								// Advances for every position, including skipped ones, so cpos
								// stays in step with x2.
								cpos++;
							}
							
							// Jumps from just past the window's right edge to the left edge of the
							// next row: continuing the example, 15 + 10 - 3 = 22.
							cpos = cpos + img.Width - (2*halfWidth + 1);
						}
						
						// Converting with the runtime type of the first element produces an int[]
						// that the cast accepts.
						this.indexes[pos] = (int[])buffer.ToArray(buffer[0].GetType());
						
						pos++;
					}
				}
			}
			else
			{
				for(int y = 0; y < img.Height; y++)
				{
					for(int x = 0; x < img.Width; x++)
					{
						buffer = new ArrayList();
					
						cpos = pos - halfHeight*img.Width - halfWidth;
					
						for(int y2 = y - halfHeight; y2 <= y + halfHeight; y2++)
						{
							for(int x2 = x - halfWidth; x2 <= x + halfWidth; x2++)
							{
								// Only in-image positions are kept, so windows near the border are
								// shorter, and the remaining entries stay in row order.
								if(x2 >= 0 && x2 < img.Width &&
								   y2 >= 0 && y2 < img.Height)
								{ buffer.Add(cpos); }
							
								cpos++;
							}
							
							cpos = cpos + img.Width - (2*halfWidth + 1);
						}
						
						this.indexes[pos] = (int[])buffer.ToArray(buffer[0].GetType());
						
						pos++;
					}
				}
			}
		}
		
		private void init(Image3DStub img, int width, NeighbourhoodShape shape, bool trim)
		{
			this.indexes = new int[img.Width*img.Height][];
			
			this.imgWidth = img.Width;
			this.imgHeight = img.Height;
			this.imgDepth = 1;
			this.imgSliceSize = imgWidth*imgHeight;
			this.sliceOffset = new int[(img.Data.Length + imgSliceSize - 1) / imgSliceSize];
			for(int k = 0; k < sliceOffset.Length; k++) { sliceOffset[k] = k*imgSliceSize; }
			this.windowWidth = width;
			// A single size is used for both sides of the window.
			this.windowHeight = width;
			this.windowDepth = 1;
			this.windowShape = shape;
			
			ArrayList buffer;
			
			switch(shape)
			{
				case NeighbourhoodShape.rectangle:
				{
					int halfWidth = (int)Math.Ceiling((double)width / 2) - 1;
					int halfHeight = halfWidth;
					
					int pos = 0;
					int cpos;
					
					if(!trim)
					{
						for(int y = 0; y < img.Height; y++)
						{
							for(int x = 0; x < img.Width; x++)
							{
								buffer = new ArrayList();
							
								cpos = pos - halfHeight*img.Width - halfWidth;
							
								for(int y2 = y - halfHeight; y2 <= y + halfHeight; y2++)
								{
									for(int x2 = x - halfWidth; x2 <= x + halfWidth; x2++)
									{
										if(x2 < 0 || x2 >= img.Width || y2 < 0 || y2 >= img.Height)
										{ buffer.Add(-1); }
										else
										{ buffer.Add(cpos); }
									
										cpos++;
									}
									
									cpos = cpos + img.Width - (2*halfWidth + 1);
								}
								
								this.indexes[pos] = (int[])buffer.ToArray(buffer[0].GetType());
								
								pos++;
							}
						}
					}
					else
					{
						for(int y = 0; y < img.Height; y++)
						{
							for(int x = 0; x < img.Width; x++)
							{
								buffer = new ArrayList();
							
								cpos = pos - halfHeight*img.Width - halfWidth;
							
								for(int y2 = y - halfHeight; y2 <= y + halfHeight; y2++)
								{
									for(int x2 = x - halfWidth; x2 <= x + halfWidth; x2++)
									{
										if(x2 >= 0 && x2 < img.Width &&
										   y2 >= 0 && y2 < img.Height)
										{ buffer.Add(cpos); }
									
										cpos++;
									}
									
									cpos = cpos + img.Width - (2*halfWidth + 1);
								}
								
								this.indexes[pos] = (int[])buffer.ToArray(buffer[0].GetType());
								
								pos++;
							}
						}
					}
					
					break;
				}
				case NeighbourhoodShape.cross:
				{	
					int pos = 0;
					
					// Arm length of the cross: width 5 gives 2, so each of the four arms reaches
					// two pixels. The centre pixel itself is not included.
					int n = (int)Math.Ceiling((width-1) / 2d);
					
					if(!trim)
					{
						for(int y = 0; y < img.Height; y++)
						{
							for(int x = 0; x < img.Width; x++)
							{
								buffer = new ArrayList();
								
								int cpos = x + img.Width*y;
								
								// Entries are grouped by distance, in the order right, down, left,
								// up for each i, so an untrimmed window holds 4*n entries.
								for(int i = 1; i <= n; i++)
								{
									buffer.Add((x+i) < img.Width  ? cpos + i : -1);
									buffer.Add((y+i) < img.Height ? cpos + i*img.Width : -1);
									buffer.Add((x-i) >= 0 ? cpos - i : -1);
									buffer.Add((y-i) >= 0 ? cpos - i*img.Width : -1);
								}
								
								this.indexes[pos] = (int[])buffer.ToArray(buffer[0].GetType());
									
								pos++;
							}
						}
					}
					else
					{
						for(int y = 0; y < img.Height; y++)
						{
							for(int x = 0; x < img.Width; x++)
							{
								buffer = new ArrayList();
								
								int cpos = x + img.Width*y;
								
								for(int i = 1; i <= n; i++)
								{
									// Arms that leave the image are skipped, so a corner pixel
									// gets fewer entries.
									if((x+i) < img.Width)  {buffer.Add(cpos + i);}
									if((y+i) < img.Height) {buffer.Add(cpos + i*img.Width);}
									if((x-i) >= 0) 		   {buffer.Add(cpos - i);}
									if((y-i) >= 0) 		   {buffer.Add(cpos - i*img.Width);}
								}
								
								this.indexes[pos] = (int[])buffer.ToArray(buffer[0].GetType());
									
								pos++;
							}
						}
					}
					
					break;
				}
				case NeighbourhoodShape.circle:
				{
					int halfWidth = (int)Math.Ceiling((double)width / 2) - 1;
					int halfHeight = (int)Math.Ceiling((double)width / 2) - 1;
					// Squared radius for the disc test: width 5 gives radius 2, which keeps 13
					// positions including the centre.
					int sqR = halfWidth*halfWidth;
					int cpos;
					
					int pos = 0;
					
					if(!trim)
					{						
						for(int y = 0; y < img.Height; y++)
						{
							for(int x = 0; x < img.Width; x++)
							{
								buffer = new ArrayList();
								
								cpos = x + img.Width*y;
								
								for(int y2 = y - halfHeight; y2 <= y + halfHeight; y2++)
								{
									for(int x2 = x - halfWidth; x2 <= x + halfWidth; x2++)
									{
										// The index is recomputed from x2 and y2 at every
										// position, so the row-jump arithmetic used for the
										// rectangle is not needed here.
										cpos = x2 + y2*img.Width;
										
										// The disc test comes first, so an untrimmed window holds
										// -1 only for disc positions that fall outside the image.
										if((x-x2)*(x-x2)+(y-y2)*(y-y2) <= sqR)
										{
											if(x2 < 0 || x2 >= img.Width || y2 < 0 || y2 >= img.Height)
											{ buffer.Add(-1); }
											else
											{ buffer.Add(cpos); }
										}
									}
								}
								
								this.indexes[pos] = (int[])buffer.ToArray(buffer[0].GetType());
								
								pos++;
							}
						}
					}
					else
					{
						for(int y = 0; y < img.Height; y++)
						{
							for(int x = 0; x < img.Width; x++)
							{
								buffer = new ArrayList();
								
								cpos = x + img.Width*y;
								
								for(int y2 = y - halfHeight; y2 <= y + halfHeight; y2++)
								{
									for(int x2 = x - halfWidth; x2 <= x + halfWidth; x2++)
									{
										cpos = x2 + y2*img.Width;
										
										if((x-x2)*(x-x2)+(y-y2)*(y-y2) <= sqR)
										{
											if(x2 >= 0 && x2 < img.Width && y2 >= 0 && y2 < img.Height)
											{ buffer.Add(cpos); }
										}
									}
								}
								
								this.indexes[pos] = (int[])buffer.ToArray(buffer[0].GetType());
								
								pos++;
							}
						}
					}
					
					break;
				}
			}
		}
		//------------------------------------------------------------
		
		
		public int[] getWindow(int index)
		{
			// An index in the first slice returns the stored array itself, so a caller that writes
			// into it alters the table.
			if(index < imgSliceSize)
			{ return indexes[index]; }
			
			// The offset is the start of the index's slice, so subtracting it gives the in-slice
			// position. With 100-pixel slices, index 250 gives offset 200 and local index 50, and
			// each non -1 entry is shifted by 200.
			int offset = sliceOffset[index / imgSliceSize];
			index -= offset;
			
			int[] temp = new int[indexes[0].Length];
			
			for(int i = 0; i < indexes[0].Length; i++)
			{ temp[i] = (indexes[index][i] == -1)? -1: indexes[index][i] + offset; }
			
			return temp;
		}
		
		/// <summary>
		/// Computes the same result as getWindow(int), from index alone.
		/// </summary>
		public int[] getWindow(int index, Image3DStub img, int wWidth, int wHeight)
		{
			if(index < imgSliceSize)
			{ return indexes[index]; }
			
			int offset = sliceOffset[index / imgSliceSize];
			index -= offset;
			
			int[] temp = new int[indexes[0].Length];
			
			for(int i = 0; i < indexes[0].Length; i++)
			{ temp[i] = (indexes[index][i] == -1)? -1: indexes[index][i] + offset; }
			
			return temp;
		}
		
		public float[] getValues(Image3DStub img, int index, bool fillWithNaN)
		{
			// The buffer is sized to the full window area and is shrunk below when positions are
			// skipped.
			float[] vals = new float[windowWidth*windowHeight*windowDepth];
			
			int[] currIndex;
			
			if(index < imgSliceSize)
			{ currIndex = indexes[index]; }
			else
			{
				int offset = sliceOffset[index / imgSliceSize];
				index -= offset;
				
				currIndex = new int[indexes[0].Length];
			
				for(int i = 0; i < indexes[0].Length; i++)
				{ currIndex[i] = (indexes[index][i] == -1)? -1: indexes[index][i] + offset; }
			}
			
			// Out-of-image positions become NaN in place, so each value keeps its window position.
			if(fillWithNaN)
			{
				for(int i = 0; i < currIndex.Length; i++)
				{ vals[i] = (currIndex[i] == -1)? float.NaN: img.Data[currIndex[i]]; }
			}
			else
			{
				// Valid values are packed to the front in window order, and the array is then cut
				// to their count.
				int count = 0;
				
				for(int i = 0; i < currIndex.Length; i++)
				{
					if(currIndex[i] != -1)
					{
						vals[count] = img.Data[currIndex[i]];
						count++;
					}
				}
				
				if(count != vals.Length)
				{ Array.Resize(ref vals, count); }
			}			
			return vals;
		}
		
		public bool needRefresh(Image3DStub img, int width, int height, int depth)
		{
			// Compares the image width and height, and all three window dimensions, against those
			// stored at construction. The shape and the image depth are not part of the check.
			return img.Width != imgWidth || img.Height != imgHeight || width != windowWidth || height != windowHeight || depth != windowDepth;
		}
	}
}
