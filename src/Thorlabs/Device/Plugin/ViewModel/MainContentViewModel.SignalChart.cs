/*
 * Builds and refreshes a chart that shows two periods of a ramp waveform with a trigger pulse, and
 * polls the device settings that drive it. InitSignalChart creates the two line series and the
 * points, markers, note and Y-axis label once, and adds them to the chart collections. SetupLines
 * later moves those same objects in place instead of recreating them. GetSettingReport reads each
 * parameter from the device and updates the backing fields that differ. When any chart-relevant
 * value changed, it rebuilds the sweep-time text and starts SetupLinesAsync, which runs the redraw
 * on the UI dispatcher. InitSignalChart must run before SetupLines or set_amplitude, because both
 * use the objects it creates.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Mvvm;
using BriveTix;
using TL_WPF_UserControls.Classes;
using TL_WPF_UserControls.Classes.TL_SignalPlot;


namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable
    {
        #region Methods

        /// <summary>
        /// Sets the axis ranges and creates every chart overlay for the current ramp mode. The
        /// overlays start at placeholder heights, and SetupLines later computes the real waveform
        /// and positions.
        /// </summary>
        public void InitSignalChart()
        {
            // The span markers run from pixel 0 to -BottomOffset (here -30), and their horizontal
            // stubs sit at half that depth (-15).
            BottomOffset = 30;

            // Both branches split one 200-sample period into a falling part (descendingRamp) and a
            // rising part (risingRamp): 100/100 in modulation mode, 166/34 in any other mode.
            // SetupLines repeats this split, and the two must agree because every index and marker
            // below depends on it.
            if (RampMode == (byte)RampModes.ModulationSignal)
            {
                risingRamp = 100;
                descendingRamp = 100;
            }
            else
            {
                risingRamp = 166;
                descendingRamp = 34;
            }

            // Two periods are plotted, so XMax is 400 in either mode: (100+100)*2 or (166+34)*2.
            // The line buffers are sized from it, and SetupLines writes exactly that many samples.
            XMax = (risingRamp + descendingRamp) * 2;
            XMin = 0;
            YMax = 48;
            // These are placeholder extremes. SetupLines replaces YMax_Limit with DCOffset +
            // Amplitude (or DCOffset when the ramp is off) and YMin_Limit with DCOffset.
            YMax_Limit = 45;
            YMin = 0;
            YMin_Limit = YMin + DCOffset;

            //line data
            if (_amp_Line == null)
            {
                // Each series is created only while its field is null. Later calls reuse the
                // existing buffer, whose length was fixed by XMax on the first call.
                _amp_Line = new LineSeries();
                
                _amp_Line.LineName = "Amplitude";
                _amp_Line.LineBrush = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"];
                // Each sample carries its own index for placement on the X domain. All values
                // start at zero until SetupLines fills in the waveform.
                _amp_Line.LineData = new DataPoint[(int)XMax];

                for (int i = 0; i < (int)XMax; i++)
                { _amp_Line.LineData[i] = new DataPoint { DataIndex = i, DataValue = 0 }; }
              
                _amp_Line.LineVisible = true;
                _amp_Line.CheckBoxVisible = false;
            }

            if (_trigger_Line == null)
            {
                // The trigger series is sized and indexed like the amplitude line, so both share
                // the same 400-sample X axis.
                _trigger_Line = new LineSeries();

                _trigger_Line.LineName = "Trigger";
                _trigger_Line.LineBrush = Brushes.Green;
                _trigger_Line.LineData = new DataPoint[(int)XMax];
                
                for (int i = 0; i < (int)XMax; i++)
                { _trigger_Line.LineData[i] = new DataPoint { DataIndex = i, DataValue = 0 }; }
   
                _trigger_Line.LineVisible = true;
                _trigger_Line.CheckBoxVisible = false;
            }

            _amplitude_LineGraph.Add(_amp_Line);
            _amplitude_LineGraph.Add(_trigger_Line);

            //data points
            _amp_point1 = new PlotPoint
            {
                PointColor = Brushes.Red,
                PointSize = 8,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value = 0,
                Y_Pos_Value = YMax_Limit,
                XLabel = "X",
                YLabel = "Y",
                PathPoints = new PointCollection()
            };

            // The five points mark the corners of two periods. With the 166/34 split they sit at x
            // = 0, 34, 200, 234 and 400, alternating between YMax_Limit at the peaks and
            // YMin_Limit at the valleys. Point2 is the first valley.
            _amp_point2 = new PlotPoint
            {
                PointColor = Brushes.Red,
                PointSize = 8,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value = descendingRamp,
                Y_Pos_Value = YMin_Limit,
                XLabel = "X",
                YLabel = "Y",
                PathPoints = new PointCollection()
            };

            _amp_point3 = new PlotPoint
            {
                PointColor = Brushes.Red,
                PointSize = 8,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value = risingRamp + descendingRamp,
                Y_Pos_Value = YMax_Limit,
                XLabel = "X",
                YLabel = "Y",
                PathPoints = new PointCollection()
            };

            _amp_point4 = new PlotPoint
            {
                PointColor = Brushes.Red,
                PointSize = 8,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value = risingRamp + descendingRamp * 2,
                Y_Pos_Value = YMin_Limit,
                XLabel = "X",
                YLabel = "Y",
                PathPoints = new PointCollection()
            };

             _amp_point5 = new PlotPoint
            {
                PointColor = Brushes.Red,
                PointSize = 8,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value = (risingRamp + descendingRamp) * 2,
                Y_Pos_Value = YMax_Limit,
                XLabel = "X",
                YLabel = "Y",
                PathPoints = new PointCollection()
            };


            _amplitude_DataPoints.Add(_amp_point1);
            _amplitude_DataPoints.Add(_amp_point2);
            _amplitude_DataPoints.Add(_amp_point3);
            _amplitude_DataPoints.Add(_amp_point4);
            _amplitude_DataPoints.Add(_amp_point5);

            //note
            SweepExpansion_Time = (SweepExpansion_ActualValue * rising_time) >= 1000 ? ((SweepExpansion_ActualValue * rising_time) / 1000).ToString() + " s" : (SweepExpansion_ActualValue * rising_time).ToString() + " ms";

            // SweepExpansion_Time is the expansion factor times rising_time, written in seconds
            // when it reaches 1000 and in milliseconds below that; 2 × 300, for example, gives
            // "600 ms". The note centres that text over the first rising span, at x = (34 + 200) /
            // 2 = 117 for the 166/34 split, 20 pixels short of the plot height.
            _amp_note3 = new PlotNote
            {
                NoteColor = System.Windows.Media.Brushes.Red,
                NoteSize = 12,
                NoteString = SweepExpansion_Time,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value = (_amp_point2.X_Pos_Value + _amp_point3.X_Pos_Value) / 2,
                Y_Pos_Type = Pos_Definition.ID_PIXEL,
                Y_Pos_Pixel = (int)PlotHeight - 20
            };

            _amplitude_Notes.Add(_amp_note3);

            //marker
            _amp_marker1 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Red,
                DashedMarker = false,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_PIXEL,
                X_Pos_Value1 = _amp_point2.X_Pos_Value,
                Y_Pos_Pixel1 = 0,
                X_Pos_Value2 = _amp_point2.X_Pos_Value,
                Y_Pos_Pixel2 = (int)(-BottomOffset)
            };

            // marker1 and marker3 are vertical ticks at the start (point2) and end (point3) of the
            // first rising span. marker2 and marker4 are 30-unit horizontal stubs at half the tick
            // depth, each pointing inward from its tick.
            _amp_marker2 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Red,
                DashedMarker = false,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_PIXEL,
                X_Pos_Value1 = _amp_point2.X_Pos_Value,
                Y_Pos_Pixel1 = (int)(-BottomOffset)/2,
                X_Pos_Value2 = _amp_point2.X_Pos_Value + 30,
                Y_Pos_Pixel2 = (int)(-BottomOffset)/2

            };

             _amp_marker3 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Red,
                DashedMarker = false,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_PIXEL,
                X_Pos_Value1 = _amp_point3.X_Pos_Value,
                Y_Pos_Pixel1 = 0,
                X_Pos_Value2 = _amp_point3.X_Pos_Value,
                Y_Pos_Pixel2 = (int)(-BottomOffset)
            };

            _amp_marker4 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Red,
                DashedMarker = false,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_PIXEL,
                X_Pos_Value1 = _amp_point3.X_Pos_Value - 30,
                Y_Pos_Pixel1 = (int)(-BottomOffset)/2,
                X_Pos_Value2 = _amp_point3.X_Pos_Value,
                Y_Pos_Pixel2 = (int)(-BottomOffset)/2
            };

            // These are dashed guides for the peak. max_marker1 runs along YMax_Limit from x=0 to
            // point3, and max_marker2 drops from point3 to y=0. The min pair below does the same
            // at YMin_Limit, ending at point2.
            _amp_max_marker1 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Orange,
                DashedMarker = true,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value1 = 0,
                Y_Pos_Value1 = YMax_Limit,
                X_Pos_Value2 = _amp_point3.X_Pos_Value,
                Y_Pos_Value2 = YMax_Limit
            };

            _amp_max_marker2 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Orange,
                DashedMarker = true,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value1 = _amp_point3.X_Pos_Value,
                Y_Pos_Value1 = YMax_Limit,
                X_Pos_Value2 = _amp_point3.X_Pos_Value,
                Y_Pos_Value2 = 0
            };

            _amp_min_marker1 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Orange,
                DashedMarker = true,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value1 = 0,
                Y_Pos_Value1 = YMin_Limit,
                X_Pos_Value2 = _amp_point2.X_Pos_Value,
                Y_Pos_Value2 = YMin_Limit
            };

            _amp_min_marker2 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Orange,
                DashedMarker = true,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value1 = _amp_point2.X_Pos_Value,
                Y_Pos_Value1 = YMin_Limit,
                X_Pos_Value2 = _amp_point2.X_Pos_Value,
                Y_Pos_Value2 = 0
            };

            // The trigger markers start as zero-length placeholders. SetupLines places them at the
            // last high trigger sample and at the height the trigger percentage reaches on the
            // ramp.
            _amp_trigger_marker1 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Orange,
                DashedMarker = true,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value1 = 0,
                Y_Pos_Value1 = 0,
                X_Pos_Value2 = 0,
                Y_Pos_Value2 = 0
            };

             _amp_trigger_marker2 = new PlotMarker
            {
                MarkerColor = System.Windows.Media.Brushes.Orange,
                DashedMarker = true,
                X_Pos_Type = Pos_Definition.ID_DOMAIN,
                Y_Pos_Type = Pos_Definition.ID_DOMAIN,
                X_Pos_Value1 = 0,
                Y_Pos_Value1 = YMin,
                X_Pos_Value2 = 0,
                Y_Pos_Value2 = 0
            };

            // The order here matches the order set_amplitude uses when it re-adds the markers.
            _amplitude_Markers.Add(_amp_marker1);
            _amplitude_Markers.Add(_amp_marker2);
            _amplitude_Markers.Add(_amp_marker3);
            _amplitude_Markers.Add(_amp_marker4);
            _amplitude_Markers.Add(_amp_max_marker1);
            _amplitude_Markers.Add(_amp_max_marker2);
            _amplitude_Markers.Add(_amp_min_marker1);
            _amplitude_Markers.Add(_amp_min_marker2);
            _amplitude_Markers.Add(_amp_trigger_marker1);
            _amplitude_Markers.Add(_amp_trigger_marker2);

            //Y-axis label
            _trigger_y_label = new PlotYAxisLabel
            {
                LabelColor = (SolidColorBrush)Application.Current.Resources["MarkerBrushKey"],
                LabelLocation = 0,
                YAxisLabel = ""
            };
            // The label starts empty at location 0. SetupLines moves it to the trigger height and
            // gives it two-decimal text.
            _userYAxisLabels.Add(_trigger_y_label);

            // This flag is set last, so it becomes true only after every object that SetupLines
            // updates exists.
            isSignalChartInitialized = true;
        }

        /// <summary>
        /// Task.Run leaves the caller's thread, and Dispatcher.Invoke then blocks that pool thread
        /// at Render priority until SetupLines and the plot refresh have finished on the UI thread.
        /// When Application.Current is null, nothing runs.
        /// </summary>
        private async Task SetupLinesAsync()
        {
            await Task.Run(() =>
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        SetupLines();

                        if (TL_SignalPlotCtrl != null)
                        {
                            // The plot is refreshed only after SetupLines has changed the data,
                            // and only when the control exists.
                            TL_SignalPlotCtrl.UpdateSignalPlot();
                        }
                    }));
                }
            }); //end task
        }

        /// <summary>
        /// Recomputes the limits, waveform samples, trigger pulse and overlay positions in place,
        /// on the objects InitSignalChart created.
        /// </summary>
        private void SetupLines()
        {
			bool lockTaken = false;

			try
			{
				//Acquire lock
				Monitor.TryEnter(_updateSignalChartLock, ref lockTaken);
				// TryEnter without a timeout does not wait. If another thread holds the lock, this
				// whole update is skipped and the chart keeps its previous state until the next
				// call.
				if (lockTaken == true)
				{
					// DCOffset 5 and Amplitude 30 with the ramp enabled give limits of 35 and 5.
					// With the ramp disabled both limits are 5 and the line is flat.
					YMax_Limit = RampEnabled == true ? DCOffset + Amplitude : DCOffset;
					YMin_Limit = DCOffset;

					// This split must match the one in InitSignalChart. Both splits fill the
					// 400-sample buffers exactly.
					if (RampMode == (byte)RampModes.ModulationSignal)
					{
						risingRamp = 100;
						descendingRamp = 100;
					}
					else
					{
						risingRamp = 166;
						descendingRamp = 34;
					}

					//update line
					_amp_point1.Y_Pos_Value = YMax_Limit;
					// Only points 2 and 4 move in X, because the falling length changes with the
					// mode. Points 1, 3 and 5 stay at 0, 200 and 400 in both modes.
					_amp_point2.X_Pos_Value = descendingRamp;
					_amp_point2.Y_Pos_Value = YMin_Limit;
					_amp_point3.Y_Pos_Value = YMax_Limit;
					_amp_point4.X_Pos_Value = risingRamp + descendingRamp * 2;
					_amp_point4.Y_Pos_Value = YMin_Limit;
					_amp_point5.Y_Pos_Value = YMax_Limit;
					_amp_note3.NoteString = SweepExpansion_Time;
					_amp_note3.X_Pos_Value = (_amp_point2.X_Pos_Value + _amp_point3.X_Pos_Value) / 2;
					// The note is re-centred over the first rising span and re-anchored to the
					// current PlotHeight.
					_amp_note3.Y_Pos_Pixel = (int)PlotHeight - 20;

					// marker3 and marker4 keep their X positions from InitSignalChart, because
					// point3 stays at 200 in both modes.
					_amp_marker1.X_Pos_Value1 = _amp_point2.X_Pos_Value;
					_amp_marker1.X_Pos_Value2 = _amp_point2.X_Pos_Value;
					_amp_marker2.X_Pos_Value1 = _amp_point2.X_Pos_Value;
					_amp_marker2.Y_Pos_Pixel1 = (int)(-BottomOffset) / 2;
					_amp_marker2.X_Pos_Value2 = _amp_point2.X_Pos_Value + 30;
					_amp_marker2.Y_Pos_Pixel2 = (int)(-BottomOffset) / 2;
					_amp_marker4.Y_Pos_Pixel1 = (int)(-BottomOffset) / 2;
					_amp_marker4.Y_Pos_Pixel2 = (int)(-BottomOffset) / 2;
					_amp_max_marker1.Y_Pos_Value1 = YMax_Limit;
					_amp_max_marker1.Y_Pos_Value2 = YMax_Limit;
					_amp_max_marker2.Y_Pos_Value1 = YMax_Limit;
					_amp_min_marker1.X_Pos_Value2 = _amp_point2.X_Pos_Value;
					_amp_min_marker1.Y_Pos_Value1 = YMin_Limit;
					_amp_min_marker1.Y_Pos_Value2 = YMin_Limit;
					_amp_min_marker2.X_Pos_Value1 = _amp_point2.X_Pos_Value;
					_amp_min_marker2.X_Pos_Value2 = _amp_point2.X_Pos_Value;
					_amp_min_marker2.Y_Pos_Value1 = YMin_Limit;

					//line
					double[] amplitudeTemp = new double[(int)XMax];
					// amplitudeTemp mirrors every value written to the line, so the min and max
					// can be taken from a plain array. tempIndex walks the first period, and the
					// second period is written one full period (risingRamp + descendingRamp)
					// further on.
					int tempIndex = 0;

					//Top-left
					if (RampEnabled == true)
					{
						// In the falling segment, limits of 35/5 with 34 falling samples give a
						// step of 30/34 ≈ 0.882, so values run from 35 down to about 5.88. The
						// valley value itself is the first rising sample. Samples i and i+200
						// receive the same value.
						double amp_step = (YMax_Limit - YMin_Limit) / descendingRamp;

						for (int i = 0; i < descendingRamp; i++)
						{
							double temp = YMax_Limit - i * amp_step;
							_amp_Line.LineData[i].DataValue = temp;
							_amp_Line.LineData[i + descendingRamp + risingRamp].DataValue = temp;
							amplitudeTemp[tempIndex] = temp;
							amplitudeTemp[tempIndex + descendingRamp + risingRamp] = temp;
							tempIndex++;
						}

						//Middle
						amp_step = (YMax_Limit - YMin_Limit) / risingRamp;

						// In the rising segment the step is 30/166 ≈ 0.181, so values run from 5
						// up to about 34.82 at indexes 34–199 and 234–399. tempIndex continues
						// from 34, so amplitudeTemp is filled the same way.
						for (int i = 0; i < risingRamp; i++)
						{
							double temp = YMin_Limit + i * amp_step;
							_amp_Line.LineData[i + descendingRamp].DataValue = temp;
							_amp_Line.LineData[i + risingRamp + descendingRamp * 2].DataValue = temp;
							amplitudeTemp[tempIndex] = temp;
							amplitudeTemp[tempIndex + risingRamp + descendingRamp] = temp;
							tempIndex++;
						}
					}
					else
					{
						// With the ramp off, all 400 samples sit at YMax_Limit, which equals
						// DCOffset in this case.
						for (int i = 0; i < (risingRamp + descendingRamp) * 2; i++)
						{
							_amp_Line.LineData[i].DataValue = YMax_Limit;
							amplitudeTemp[tempIndex] = YMax_Limit;
							tempIndex++;
						}
					}

					// Every index was written above, because XMax is exactly two periods, so no
					// zero left from initialisation can affect the min or max.
					_amp_Line.MinValue = amplitudeTemp.Min();
					_amp_Line.MaxValue = amplitudeTemp.Max();


					// The trigger percentage sets how many rising samples the pulse lasts.
					// _trigger 50 with 166 rising samples gives 83 on and 83 off, and a result of
					// 0 is raised to 1. The high run stays inside the buffer only while the on
					// count is at most risingRamp, that is for _trigger up to 100.
					TriggerOnDutyCycle = (int)((double)_trigger * risingRamp / 100);
					TriggerOnDutyCycle = TriggerOnDutyCycle < 1 ? 1 : TriggerOnDutyCycle;
					TriggerOffDutyCycle = risingRamp - TriggerOnDutyCycle;

					//constant values
					double triggerHighPower = 5;
					double triggerLowPower = 0;

					// The whole trigger line is reset to low first, so a pulse shorter than the
					// previous one leaves no old high samples behind.
					for (int i = 0; i < (descendingRamp + risingRamp) * 2; i++)
						{
							_trigger_Line.LineData[i].DataValue = triggerLowPower;
						}

					// In each period the high run starts where the rise begins: indexes 34–116 and
					// 234–316 in the example above.
					for (int i = 0; i < TriggerOnDutyCycle; i++)
					{
						_trigger_Line.LineData[i + descendingRamp].DataValue = triggerHighPower;
						_trigger_Line.LineData[i + descendingRamp * 2 + risingRamp].DataValue = triggerHighPower;
					}

					_trigger_Line.MinValue = triggerLowPower;
					_trigger_Line.MaxValue = triggerHighPower;

					//mark lines
					double triggerMarkVertexPos = DCOffset + Amplitude * _trigger / 100;

					// The trigger height is DCOffset + Amplitude × _trigger / 100, e.g. 5 + 30 ×
					// 50 / 100 = 20. Both markers meet at the last high sample, x = 34 + 83 - 1 =
					// 116: marker1 runs level at that height from x=0, and marker2 rises from YMin
					// to it.
					_amp_trigger_marker1.X_Pos_Value2 = descendingRamp + TriggerOnDutyCycle - 1;
					_amp_trigger_marker1.Y_Pos_Value1 = triggerMarkVertexPos;
					_amp_trigger_marker1.Y_Pos_Value2 = triggerMarkVertexPos;

					_amp_trigger_marker2.X_Pos_Value1 = descendingRamp + TriggerOnDutyCycle - 1;
					_amp_trigger_marker2.X_Pos_Value2 = descendingRamp + TriggerOnDutyCycle - 1;
					_amp_trigger_marker2.Y_Pos_Value2 = triggerMarkVertexPos;

					_trigger_y_label.LabelLocation = triggerMarkVertexPos;
					// The label shows that height with two decimals, e.g. "20.00".
					_trigger_y_label.YAxisLabel = triggerMarkVertexPos.ToString("F2");
				}
			}
			catch (Exception ex)
			{
				// Errors are passed to ErrorHandle through the dispatcher, and the finally block
				// still releases the lock.
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { ErrorHandle(ex); }));
			}
			finally
			{
				//Release lock
				if (lockTaken)
				{
					// The lock is released only when this call took it, because Monitor.Exit on a
					// lock the thread does not hold throws.
					Monitor.Exit(_updateSignalChartLock);
				}
			}

        } // end setup Lines

		/// <summary>
		/// Enabling re-adds the shared objects from InitSignalChart, but only into collections that
		/// are empty, so repeated calls add no duplicates. Disabling clears all four overlay
		/// collections. The two line series are left in place in both cases, and the tooltip and
		/// title text follow the state.
		/// </summary>
		public void set_amplitude(Boolean IsAmplitudeEnabled)
        {
            if (IsAmplitudeEnabled)
            {
                // The same instances are re-added, so the positions SetupLines writes onto them
                // still apply once they are shown again.
                if (Amplitude_DataPoints.Count == 0)
                {
                    Amplitude_DataPoints.Add(_amp_point1);
                    Amplitude_DataPoints.Add(_amp_point2);
                    Amplitude_DataPoints.Add(_amp_point3);
                    Amplitude_DataPoints.Add(_amp_point4);
                    Amplitude_DataPoints.Add(_amp_point5);
                }

                //add markers
                if (Amplitude_Markers.Count == 0)
                {
                    Amplitude_Markers.Add(_amp_marker1);
                    Amplitude_Markers.Add(_amp_marker2);
                    Amplitude_Markers.Add(_amp_marker3);
                    Amplitude_Markers.Add(_amp_marker4);
                    Amplitude_Markers.Add(_amp_max_marker1);
                    Amplitude_Markers.Add(_amp_max_marker2);
                    Amplitude_Markers.Add(_amp_min_marker1);
                    Amplitude_Markers.Add(_amp_min_marker2);
                    Amplitude_Markers.Add(_amp_trigger_marker1);
                    Amplitude_Markers.Add(_amp_trigger_marker2);
                }

                if (UserYAxisLabels.Count == 0)
                { UserYAxisLabels.Add(_trigger_y_label); }

                if (Amplitude_Notes.Count == 0)
                {
                    Amplitude_Notes.Add(_amp_note3);
                }

                CalibrationToolTip = "Calibration";
                SignalChartTitle = "SA201B Signal Graph";
            }
            else
            {
                //clear markers, notes, data points
                if (Amplitude_DataPoints.Count > 0)
                { Amplitude_DataPoints.Clear(); }

                if (Amplitude_Markers.Count > 0)
                { Amplitude_Markers.Clear(); }

                if (Amplitude_Notes.Count > 0)
                { Amplitude_Notes.Clear(); }

                if (UserYAxisLabels.Count > 0)
                { UserYAxisLabels.Clear(); }

                CalibrationToolTip = "Eanble amplitude output to allow calibration";
                SignalChartTitle = "SA201B Signal Graph - Amplitude Disabled";
            }

        } // end set_amplitude


        /// <summary>
        /// Polls the device one parameter at a time and compares each value with its backing field.
        /// On a difference it assigns the field directly and raises OnPropertyChanged by name, so
        /// the public setters do not run. Chart-relevant changes set an _isNew flag, and any set
        /// flag at the end triggers a new sweep-time text and a redraw.
        /// </summary>
        private void GetSettingReport()
        {
            try
            {
                // These scratch fields are reset before the reads. deviceValue is first boxed as a
                // ushort, and the same variable is passed by ref to each read.
                floatValue = 0;
                uint16Value = 0;
                uintValue = 0;
                byteValue = 0;

                object deviceValue = uint16Value;
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansion, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                uint16Value = Convert.ToUInt16(deviceValue);
                ushort sweepExpansionIndex;
                // Only the factors 1, 2, 5, 10, 20, 50 and 100 are recognised, mapped to selection
                // indexes 0–6; a reading of 20, for example, selects index 4. Any other reading
                // falls back to index 0 and factor 1.
                if (uint16Value == 1) { sweepExpansionIndex = 0; SweepExpansion_ActualValue = 1; }
                else if (uint16Value == 2) { sweepExpansionIndex = 1; SweepExpansion_ActualValue = 2; }
                else if (uint16Value == 5) { sweepExpansionIndex = 2; SweepExpansion_ActualValue = 5; }
                else if (uint16Value == 10) { sweepExpansionIndex = 3; SweepExpansion_ActualValue = 10; }
                else if (uint16Value == 20) { sweepExpansionIndex = 4; SweepExpansion_ActualValue = 20; }
                else if (uint16Value == 50) { sweepExpansionIndex = 5; SweepExpansion_ActualValue = 50; }
                else if (uint16Value == 100) { sweepExpansionIndex = 6; SweepExpansion_ActualValue = 100; }
                else { sweepExpansionIndex = 0; SweepExpansion_ActualValue = 1; }
                if (_sweepExpansionSel != sweepExpansionIndex)
                {
                    _sweepExpansionSel = sweepExpansionIndex;
                    _isNewSweepExpansionSel = true;
                    OnPropertyChanged("SweepExpansionSel");
                }


                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffset, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                // While UpdateDCOffsetFromSlider is set, the reading is fetched but discarded,
                // leaving the value being edited untouched.
                if (!UpdateDCOffsetFromSlider)
                {
                    uint16Value = Convert.ToUInt16(deviceValue);
                    // The raw reading is scaled and rounded to two decimals and compared with the
                    // current value rounded the same way, so only a change visible at two decimals
                    // counts. For example, a raw 500 with a scale of 0.01 gives 5.00.
                    double tempDC = Math.Round(uint16Value * _dcOffsetScale, 2);
                    if (Math.Round(_dcOffset, 2) != tempDC)
                    {
                        _dcOffset = tempDC;
                        _isNewDCOffset = true;
                        _dcOffsetString = _dcOffset.ToString("F2");
                        OnPropertyChanged("DCOffsetString");
                        OnPropertyChanged("DCOffset");
                    }
                }


                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTime, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                if (!UpdateRiseTimeFromSlider)
                {
                    // This read uses an unboxing cast, which succeeds only when deviceValue holds
                    // a boxed ushort. The other reads use Convert, which also accepts other
                    // numeric types.
                    if (_riseTime != (ushort)deviceValue)
                    {
                        _riseTime = (ushort)deviceValue;
                        _isNewRiseTime = true;
                        OnPropertyChanged("RiseTime");
                    }
                }


                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitude, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                if (!UpdateAmplitudeFromSlider)
                {
                    uint16Value = Convert.ToUInt16(deviceValue);
                    // The amplitude uses the same scale-round-compare rule as the DC offset, with
                    // _amplitudeScale.
                    double tempAmp = Math.Round(uint16Value * _amplitudeScale, 2);
                    if (Math.Round(_amplitude, 2) != tempAmp)
                    {
                        _amplitude = tempAmp;
                        _isNewAmplitude = true;
                        _amplitudeString = _amplitude.ToString("F2");
                        OnPropertyChanged("AmplitudeString");
                        OnPropertyChanged("Amplitude");
                    }
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTrigger, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                if (!UpdateTriggerFromSlider)
                {
                    uint16Value = Convert.ToUInt16(deviceValue);
                    // The trigger is stored as the raw ushort. SetupLines treats it as a
                    // percentage of the rising span.
                    if (_trigger != uint16Value)
                    {
                        _trigger = uint16Value;
                        _isNewTrigger = true;
                        OnPropertyChanged("Trigger");
                    }
                }


                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hPDAmpGain, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                uint16Value = Convert.ToUInt16(deviceValue);
                // The gain has no slider guard, so the device value is always taken.
                if (_pDAmpGain != uint16Value)
                {
                    _pDAmpGain = uint16Value;
                    _isNewPDAmpGain = true;
                    OnPropertyChanged("PDAmpGain");
                }


                // deviceValue is boxed again, this time as a byte, for the byte-sized reads that
                // follow: ramp mode, enable, blanking and save state.
                deviceValue = byteValue;
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRampMode, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                byteValue = Convert.ToByte(deviceValue);                

                if (_rampMode != byteValue)
                {
                    _rampMode = byteValue;

                    // A changed mode swaps the active amplitude view model: the old one is
                    // deactivated and the one at index _rampMode in AmplitudeVMs is activated.
                    // This requires the mode byte to be a valid index into AmplitudeVMs.
                    _currentAmplitudeVM.IsActive = false;
                    _currentAmplitudeVM = AmplitudeVMs[_rampMode];
                    _currentAmplitudeVM.IsActive = true;

                    _isNewRampMode = true;
                    OnPropertyChanged("RampMode");
                }


                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hEnableAmplitude, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                byteValue = Convert.ToByte(deviceValue);
                if (_rampEnableValue != byteValue)
                {
                    _rampEnableValue = byteValue;
                    _isNewAmplitudeEnabledValue = true;

                    // Only a value of exactly 1 enables the ramp; any other byte disables it.
                    // set_amplitude then shows or hides the overlays to match.
                    _rampEnabled = _rampEnableValue == 1 ? true : false;

					set_amplitude(_rampEnabled);

                    OnPropertyChanged("RampEnabled");
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hIsBlankSet, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                byteValue = Convert.ToByte(deviceValue);
                if (_isBlankSet != byteValue)
                {
                    // Blanking and save-state changes update the general settings but set no
                    // _isNew flag, so they never start a redraw.
                    Device_General_Settings.EnableBlanking = byteValue == 0 ? false : true;
                    _isBlankSet = byteValue;
                    OnPropertyChanged("IsBlankSet");
                }

                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hSaveEnableState, BriveTix._TLDeviceChannel.NO_CHANNEL, ref deviceValue);
                byteValue = Convert.ToByte(deviceValue);
                if (_saveEnableState != byteValue)
                {
                    Device_General_Settings.AllowSavingAmplitudeEnabledStatus = byteValue == 0 ? false : true;
                    _saveEnableState = byteValue;
                    OnPropertyChanged("SaveEnableState");
                }


                // Any one of the eight flags leads to a single redraw. All eight are cleared
                // first, so the next poll starts with none set.
                if (_isNewSweepExpansionSel || _isNewDCOffset || _isNewRiseTime || _isNewAmplitude || _isNewPDAmpGain || _isNewTrigger || _isNewRampMode || _isNewAmplitudeEnabledValue)
                {
                    _isNewSweepExpansionSel = false;
                    _isNewDCOffset = false;
                    _isNewRiseTime = false;
                    _isNewAmplitude = false;
                    _isNewPDAmpGain = false;
                    _isNewTrigger = false;
                    _isNewRampMode = false;
                    _isNewAmplitudeEnabledValue = false;


                    // Sweep time in ms = factor × (10 + 94 × riseTime / 200). Factor 1 with rise
                    // time 0 gives 10, shown as "10.0ms". Factor 2 with rise time 100 gives 2 × 57
                    // = 114, shown as "0.114s". Factor 100 with rise time 200 gives 10400, shown
                    // as "10.40s".
                    float temp = (float)(_sweepExpansion_ActualValue * (10 + 94 * _riseTime / 200.0));
                    if (temp < 100)
                    {
                        SweepExpansion_Time = temp.ToString("F1") + "ms";
                    }
                    else if (temp < 1000)
                    {
                        temp = temp / 1000;
                        SweepExpansion_Time = temp.ToString("F3") + "s";
                    }
                    else
                    {
                        temp = temp / 1000;
                        SweepExpansion_Time = temp.ToString("F2") + "s";
                    }


                    // This call is not awaited, so the method returns while the redraw is still
                    // pending. SetupLines picks up the new SweepExpansion_Time when it runs.
                    SetupLinesAsync();

                } //if (_isNewSweepExpansionSel ...


            }
            catch (Exception ex)
            {
                    // Callers receive a plain Exception that carries the original message.
                    throw new Exception(ex.Message);
            }
        } // end GetSettingReport

		#endregion

		#region Properties

		/// <summary>
		/// Each of these properties returns early when the value is unchanged, and otherwise stores
		/// it through SetProperty, which raises the change notification.
		/// </summary>
		public bool HasParamSweepExpansion
		{
			get { return _hasParamSweepExpansion; }
			set
			{
				if (_hasParamSweepExpansion == value) return;
				SetProperty(ref _hasParamSweepExpansion, value);
			}
		}

		public bool IsCustomSweepExpansion
		{
			get { return _isCustomSweepExpansion; }
			set
			{
				if (_isCustomSweepExpansion == value) return;
				SetProperty(ref _isCustomSweepExpansion, value);
			}
		}

		public string CustomSweepExpansionToolTip
		{
			get { return _customSweepExpansionToolTip; }
			set
			{
				if (_customSweepExpansionToolTip == value) return;
				SetProperty(ref _customSweepExpansionToolTip, value);
			}
		}


		#endregion

	}// end class
}
