/*
 * Tests DistanceData on frames built in memory, whose pixel values all follow from their index.
 * Covered are how SetDistanceData takes the size from the length and picks the image, that a
 * rejected frame or header leaves later calls answering, big-endian header decoding, colour and
 * grey images, raw and shifted data, CSV output, conversions between depth values and distances
 * with their thresholds, region mean and SD, copying, and refusal of an unknown data type.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace TOF_Simulator.Tests
{
	// One class, so that no two tests share the static colour map or the NkApi lock at once.
	public class DistanceDataTests
	{
		// A frame as the camera sends it: a 640-byte header (output mode in byte 4), then the
		// pixel rows of each image, pixel i holding i % 251.
		static byte[] Frame(int scale, int images, byte outputMode)
		{
			// Scale divides 640x480: scale 4 gives 160x120 and a frame of 640 + 19200 bytes for
			// one image.
			int w = 640 / scale, h = 480 / scale;
			byte[] f = new byte[640 + h * images * w];
			f[4] = outputMode;
			for (int i = 0; i < h * images * w; i++)
			{
				// Pixel i holds i % 251, so at width 32 row 0 holds 0..31 and row 1 holds 32..63.
				f[640 + i] = (byte)(i % 251);
			}
			return f;
		}

		static DistanceData Taken(DataType type, OutputMode mode, byte[] frame)
		{
			DistanceData d = new DistanceData(type, mode);
			d.SetDistanceData(frame, frame.Length);
			return d;
		}

		static void Answers(Func<object> call)
		{
			// Wait gives false after five seconds instead of hanging the run when a call blocks on
			// a lock still held.
			bool returned = Task.Run(call).Wait(5000);
			// Frees the lock a failed check leaves held, so that the other tests still run.
			NkApi.SData = false;
			Assert.True(returned, "the call after a rejected one did not return");
		}

		[Fact]
		public void SetDistanceDataTakesTheDownscaleFromTheLengthAndTheSecondImageInDualMode()
		{
			byte[] single = Frame(4, 1, 1);
			DistanceData d = Taken(DataType.DataTypeDepth, OutputMode.OutputModeSingle, single);
			Assert.Equal(160, d.Width);
			Assert.Equal(120, d.Height);
			// The indexer is [x, y], so d[7, 5] reads offset 5 * 160 + 7 into the pixel data.
			Assert.Equal(single[640 + 5 * 160 + 7], d[7, 5]);

			byte[] dual = Frame(8, 2, 2);
			DistanceData two = Taken(DataType.DataTypeDepth, OutputMode.OutputModeDual, dual);
			Assert.Equal(80, two.Width);
			Assert.Equal(60, two.Height);
			// In dual mode the second image starts after the first image's 60 rows, hence offset
			// (60 + 3) * 80 + 2.
			Assert.Equal(dual[640 + (60 + 3) * 80 + 2], two[2, 3]);
			Assert.NotEqual(dual[640 + 3 * 80 + 2], two[2, 3]);

			byte[] full = Frame(1, 1, 1);
			Assert.Equal(640, Taken(DataType.DataTypeIr, OutputMode.OutputModeSingle, full).Width);
		}

		[Fact]
		public void RejectedFramesAndHeadersLeaveTheNextCallAnswering()
		{
			DistanceData d = Taken(DataType.DataTypeDepth, OutputMode.OutputModeSingle, Frame(20, 1, 1));
			// Rejected in turn: a length of 0, a length of 11 for a 10-byte array, 1000 bytes,
			// which match no downscale, and a header array shorter than 640 bytes.
			Assert.Throws<ArgumentException>(() => d.SetDistanceData(new byte[10], 0));
			Answers(() => d.GetRawData());
			Assert.Throws<ArgumentException>(() => d.SetDistanceData(new byte[10], 11));
			Answers(() => d.GetRawData());
			Assert.Throws<ArgumentException>(() => d.SetDistanceData(new byte[1000], 1000));
			// A new instance is used here, so a lock left held would block calls from any
			// instance, not only from the one that failed.
			Answers(() => new DistanceData(DataType.DataTypeIr, OutputMode.OutputModeSingle).GetRawData());
			Assert.Throws<ArgumentException>(() => d.GetDistanceHeader(new byte[639], new DistanceData.DISTANCE_HEADER()));
			Answers(() => d.GetRawData());
			// Width is still 32, so no rejected frame replaced the frame taken before them.
			Assert.Equal(32, d.Width);
		}

		[Fact]
		public void GetDistanceHeaderReadsBigEndianFields()
		{
			byte[] f = Frame(2, 1, 1);
			f[6] = 3;
			// Bytes 12..15 are read big-endian: 0x00012C40 = 65536 + 11328 = 76864.
			f[12] = 0x00; f[13] = 0x01; f[14] = 0x2C; f[15] = 0x40;
			f[32] = 0x07; f[33] = 0xEA;
			f[47] = 250;
			// Width is 0x0140 = 320 from bytes 130..131, and height 240 from byte 135 with byte
			// 134 left 0.
			f[130] = 0x01; f[131] = 0x40;
			f[135] = 240;
			f[137] = 4;
			f[201] = 2;
			DistanceData.DISTANCE_HEADER h = new DistanceData.DISTANCE_HEADER();
			new DistanceData(DataType.DataTypeDepth, OutputMode.OutputModeSingle).GetDistanceHeader(f, h);
			Assert.Equal(OutputMode.OutputModeSingle, h.outputMode);
			Assert.Equal(3, h.distanceMode);
			Assert.Equal(76864, h.dataSize);
			Assert.Equal(2026, h.ts.year);
			Assert.Equal(250, h.ts.msecond);
			Assert.Equal(320, h.Image1.width);
			Assert.Equal(240, h.Image1.height);
			Assert.Equal(DataType.DataTypeIr, h.Image1.dataType);
			Assert.Equal(DataType.DataTypeMotion, h.Image2.dataType);
		}

		[Fact]
		public void GetImageMapsColourTypesThroughTheTableAndGivesIrAsGrey()
		{
			byte[] f = Frame(20, 1, 1);
			DistanceData depth = Taken(DataType.DataTypeDepth, OutputMode.OutputModeSingle, f);
			depth.CreateColorTable(0, 1020);
			byte v = f[640 + 33];
			byte[] image = depth.GetImage();
			// Three bytes per pixel for a 32x24 depth image; the grey IR image below has one byte
			// per pixel, equal to the raw value.
			Assert.Equal(3 * 32 * 24, image.Length);
			Assert.Equal(new byte[] { 0, v, 255 }, new[] { image[3 * 33], image[3 * 33 + 1], image[3 * 33 + 2] });

			depth.CreateColorTable(10, 1020);
			// With the table's lower bound at 10, pixel 1, holding 1, comes out white.
			Assert.Equal(new byte[] { 255, 255, 255 }, new[] { depth.GetImage()[3], depth.GetImage()[4], depth.GetImage()[5] });

			byte[] grey = Taken(DataType.DataTypeIr, OutputMode.OutputModeSingle, f).GetImage();
			Assert.Equal(32 * 24, grey.Length);
			Assert.Equal(v, grey[33]);
		}

		[Fact]
		public void GetRawDataPutsTheHeaderInFrontOnlyInSingleMode()
		{
			byte[] f = Frame(16, 1, 1);
			f[0] = 0xAB;
			byte[] raw = Taken(DataType.DataTypeDepth, OutputMode.OutputModeSingle, f).GetRawData();
			// In single mode the raw data is the whole frame, header included; in dual mode only
			// the 40 * 30 pixel bytes are returned.
			Assert.Equal(f, raw);

			byte[] dual = Taken(DataType.DataTypeDepth, OutputMode.OutputModeDual, f).GetRawData();
			Assert.Equal(40 * 30, dual.Length);
			Assert.Equal(f[640 + 41], dual[41]);

			ushort[] shifted = Taken(DataType.DataTypeIr, OutputMode.OutputModeSingle, f).GetIr16BitShiftData();
			// Each 8-bit IR value is moved into the high byte of a ushort.
			Assert.Equal((ushort)(f[640 + 41] << 8), shifted[41]);
		}

		[Fact]
		public void GetCsvDataWritesOneLinePerRowEachValueFollowedByAComma()
		{
			byte[] f = Frame(20, 1, 1);
			DistanceData d = Taken(DataType.DataTypeDepth, OutputMode.OutputModeSingle, f);
			MemoryStream stream = new MemoryStream();
			d.GetCsvData(new StreamWriter(stream)).Flush();
			string[] lines = System.Text.Encoding.UTF8.GetString(stream.ToArray()).Split('\n');
			// 24 rows give 25 pieces, the last empty because every row ends with a line break;
			// TrimEnd allows either line ending.
			Assert.Equal(25, lines.Length);
			Assert.Equal("", lines[24]);
			Assert.StartsWith("32,33,34,", lines[1]);
			// Row 7 covers indices 224..255, whose values wrap from 250 to 0 at index 251.
			Assert.EndsWith(",249,250,0,1,2,3,4,", lines[7].TrimEnd('\r'));
			// The comma after each value leaves an empty piece after the 32 values, giving 33.
			Assert.Equal(33, lines[23].Split(',').Length);
		}

		[Fact]
		public void DistancesConvertBothWaysWithinTheThresholds()
		{
			byte[] f = Frame(20, 1, 1);
			DistanceData d = Taken(DataType.DataTypeDepth, OutputMode.OutputModeSingle, f);
			// Depth value 127 maps to 3330.694 through both the double and ushort overloads, and
			// (x, y) converts the pixel at that place.
			Assert.Equal(3330.694, d.CalculateDistance(127.0), 3);
			Assert.Equal(3330.694, d.CalculateDistance((ushort)127), 3);
			Assert.Equal(d.CalculateDistance((ushort)f[640 + 2 * 32 + 5]), d.CalculateDistance(5, 2));
			Assert.Equal(127, d.DistanceToDepthData(3330.7));
			// A negative distance gives 0; in the offset form 32767 stands where the plain form
			// gives 127, 65535 gives NaN, and a distance past the range gives 65535.
			Assert.Equal(0, d.DistanceToDepthData(-1));
			Assert.Equal(6661.388, d.CalculateDistanceOffset(65534), 3);
			Assert.True(double.IsNaN(d.CalculateDistanceOffset(65535)));
			Assert.Equal(32767, d.DistanceToDepthDataOffset(3330.7));
			Assert.Equal(65535, d.DistanceToDepthDataOffset(7000));

			// 255 gives NaN before any threshold is set here; after that, values above
			// UpperThreshold do too.
			Assert.True(double.IsNaN(d.CalculateDistance((ushort)255)));
			d.UpperThreshold = 100;
			Assert.True(double.IsNaN(d.CalculateDistance((ushort)101)));
			d.LowerThreshold = 50;
			// A threshold that would cross the other one throws, and the old value stays.
			Assert.Throws<ArgumentOutOfRangeException>(() => d.UpperThreshold = 49);
			Assert.Throws<ArgumentOutOfRangeException>(() => d.LowerThreshold = 101);
			Assert.Equal(100, d.UpperThreshold);
		}

		[Fact]
		public void CalculateAveSDCountsPixelsWithinTheThresholdsAndGivesDistancesInDepthMode()
		{
			byte[] f = Frame(20, 1, 1);
			// Row 0 holds 0..31; the region x 10..13 of rows 0 and 1 holds 10..13 and 42..45.
			DistanceData ir = Taken(DataType.DataTypeIr, OutputMode.OutputModeSingle, f);
			double m = 0, sd = 0;
			// Values 10..13 and 42..45 have mean 27.5; their population variance is 1.25 within
			// each row plus 16² = 256 between the rows, giving 257.25.
			Assert.Equal(8, ir.CalculateAveSD(10, 0, 4, 2, ref m, ref sd));
			Assert.Equal(27.5, m, 9);
			Assert.Equal(Math.Sqrt(257.25), sd, 9);

			ir.UpperThreshold = 20;
			// UpperThreshold 20 drops 42..45, leaving 4 pixels with mean 11.5; with 5 no pixel is
			// left and the mean is NaN.
			Assert.Equal(4, ir.CalculateAveSD(10, 0, 4, 2, ref m, ref sd));
			Assert.Equal(11.5, m, 9);
			ir.UpperThreshold = 5;
			Assert.Equal(0, ir.CalculateAveSD(10, 0, 4, 2, ref m, ref sd));
			Assert.True(double.IsNaN(m));

			DistanceData depth = Taken(DataType.DataTypeDepth, OutputMode.OutputModeSingle, f);
			Assert.Equal(8, depth.CalculateAveSD(10, 0, 4, 2, ref m, ref sd));
			// In depth mode the mean and SD are passed through CalculateDistance.
			Assert.Equal(depth.CalculateDistance(27.5), m, 9);
			Assert.Equal(depth.CalculateDistance(Math.Sqrt(257.25)), sd, 9);

			// x = 30 with width 4 runs past the 32 columns, and a negative x is refused too.
			Assert.Throws<ArgumentOutOfRangeException>(() => depth.CalculateAveSD(30, 0, 4, 2, ref m, ref sd));
			Assert.Throws<ArgumentOutOfRangeException>(() => depth.CalculateAveSD(-1, 0, 4, 2, ref m, ref sd));
		}

		[Fact]
		public void CopyKeepsTheFrameAndItsColourChannels()
		{
			byte[] f = Frame(10, 1, 1);
			DistanceData motion = Taken(DataType.DataTypeMotion, OutputMode.OutputModeSingle, f);
			motion.CreateColorTable(0, 1020);
			DistanceData copy = new DistanceData(motion);
			Assert.Equal(64, copy.Width);
			Assert.Equal(motion.GetImage(), copy.GetImage());
			Assert.Equal(motion.GetRawData(), copy.GetRawData());
			motion.SetDistanceData(new byte[f.Length], f.Length);
			// The copy keeps its own pixels after the source is overwritten: copy[6, 1] is offset
			// 64 + 6 = 70.
			Assert.Equal(f[640 + 70], copy[6, 1]);
		}

		[Fact]
		public void UnknownDataTypeIsRefused()
		{
			// Both constructors refuse DataTypeUnknown.
			Assert.Throws<ArgumentOutOfRangeException>(() => new DistanceData(DataType.DataTypeUnknown, OutputMode.OutputModeSingle));
			Assert.Throws<ArgumentOutOfRangeException>(() => new DistanceData(DataType.DataTypeUnknown));
		}
	}
}
