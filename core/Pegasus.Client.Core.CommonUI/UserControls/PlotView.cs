using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.SkiaSharp;
using SkiaSharp;

namespace Pegasus.Client.Core.CommonUI.UserControls
{
    /// <summary>
    /// Shows an OxyPlot <see cref="OxyPlot.PlotModel"/>: draws it with OxyPlot.SkiaSharp into a bitmap of
    /// the control's size and redraws when the model is invalidated (PlotModel.InvalidatePlot) or the
    /// control is resized. The model is attached to this view only while the view is loaded, since
    /// OxyPlot lets a model be in one view at a time. Display only: no mouse interaction.
    /// </summary>
    public class PlotView : UserControl, IPlotView
    {
        /// <summary>
        /// The model shown.
        /// </summary>
        public static readonly DependencyProperty PlotModelProperty = DependencyProperty.Register(
            nameof(PlotModel), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnPlotModelChanged));

        private readonly Image _image = new Image { Stretch = Stretch.Fill };
        private readonly object _renderLock = new object();
        private PlotModel _attachedModel;
        private bool _renderQueued;
        private bool _updateDataPending;

        /// <summary>
        /// A view with no model.
        /// </summary>
        public PlotView()
        {
            Background = Brushes.White;
            Focusable = false;
            Content = _image;
            Loaded += (s, e) => AttachModel();
            Unloaded += (s, e) => DetachModel();
            SizeChanged += (s, e) => InvalidatePlot(false);
        }

        /// <summary>
        /// The model shown.
        /// </summary>
        public PlotModel PlotModel
        {
            get => (PlotModel)GetValue(PlotModelProperty);
            set => SetValue(PlotModelProperty, value);
        }

        /// <summary>
        /// The model attached to this view (the one drawn), or null.
        /// </summary>
        public PlotModel ActualModel => _attachedModel;

        Model IView.ActualModel => _attachedModel;

        /// <summary>
        /// No controller: the view does not take mouse or keyboard input.
        /// </summary>
        public IController ActualController => null;

        /// <summary>
        /// The drawing area, in device-independent units.
        /// </summary>
        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// Redraws the model on the UI thread, after updating its data when <paramref name="updateData"/>
        /// is true. Safe to call from any thread; calls made before the redraw runs are merged.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            lock (_renderLock)
            {
                _updateDataPending |= updateData;
                if (_renderQueued)
                {
                    return;
                }

                _renderQueued = true;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Render));
        }

        // Tracker, zoom rectangle, cursor and clipboard come from mouse and keyboard input, which this
        // view does not handle, so OxyPlot never asks for them.

        /// <inheritdoc/>
        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        /// <inheritdoc/>
        public void HideTracker()
        {
        }

        /// <inheritdoc/>
        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        /// <inheritdoc/>
        public void HideZoomRectangle()
        {
        }

        /// <inheritdoc/>
        public void SetCursorType(CursorType cursorType)
        {
        }

        /// <inheritdoc/>
        public void SetClipboardText(string text)
        {
        }

        private static void OnPlotModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotView)d).AttachModel();
        }

        /// <summary>
        /// Attaches the bound model while the view is loaded, detaching the previous one.
        /// </summary>
        private void AttachModel()
        {
            var model = IsLoaded ? PlotModel : null;
            if (ReferenceEquals(model, _attachedModel))
            {
                return;
            }

            DetachModel();
            if (model == null)
            {
                return;
            }

            ((IPlotModel)model).AttachPlotView(this);
            _attachedModel = model;
            InvalidatePlot(true);
        }

        private void DetachModel()
        {
            if (_attachedModel == null)
            {
                return;
            }

            ((IPlotModel)_attachedModel).AttachPlotView(null);
            _attachedModel = null;
            _image.Source = null;
        }

        /// <summary>
        /// Draws the attached model into a bitmap of the control's size in pixels.
        /// </summary>
        private void Render()
        {
            bool updateData;
            lock (_renderLock)
            {
                updateData = _updateDataPending;
                _updateDataPending = false;
                _renderQueued = false;
            }

            var model = _attachedModel;
            if (model == null)
            {
                return;
            }

            var dpi = VisualTreeHelper.GetDpi(this);
            var width = ActualWidth;
            var height = ActualHeight;
            var pixelWidth = (int)Math.Round(width * dpi.DpiScaleX);
            var pixelHeight = (int)Math.Round(height * dpi.DpiScaleY);
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                lock (_renderLock)
                {
                    // Not laid out yet: the data update waits for the first real drawing.
                    _updateDataPending |= updateData;
                }

                return;
            }

            using (var bitmap = new SKBitmap(new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                using (var canvas = new SKCanvas(bitmap))
                using (var context = new SkiaRenderContext
                {
                    RenderTarget = RenderTarget.PixelGraphic,
                    SkCanvas = canvas,
                    DpiScale = (float)dpi.DpiScaleX,
                    UseTextShaping = false,
                })
                {
                    canvas.Clear(SKColors.White);
                    lock (model.SyncRoot)
                    {
                        ((IPlotModel)model).Update(updateData);
                        ((IPlotModel)model).Render(context, new OxyRect(0, 0, width, height));
                    }

                    canvas.Flush();
                }

                var source = BitmapSource.Create(pixelWidth, pixelHeight, 96 * dpi.DpiScaleX, 96 * dpi.DpiScaleY,
                    PixelFormats.Pbgra32, null, bitmap.GetPixels(), bitmap.ByteCount, bitmap.RowBytes);
                source.Freeze();
                _image.Source = source;
            }
        }
    }
}
