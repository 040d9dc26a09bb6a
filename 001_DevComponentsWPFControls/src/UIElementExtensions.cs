/*
 * Moves keyboard focus onto an element or a focusable part of it, returning whatever received
 * focus or null, and snapshots an element's rendered area into a bitmap-backed Image.
 */
namespace DevComponents.WPF.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	public static class UIElementExtensions
	{
		public static UIElement FocusOn(this UIElement element)
		{
			if (element.Focusable)
			{
				element.Focus();
				return element;
			}
			else
			{
				// The element recorded as focused for this element through FocusManager is tried
				// before searching its visuals.
				IInputElement elementToFocus = System.Windows.Input.FocusManager.GetFocusedElement(element);
				if (elementToFocus != null)
				{
					elementToFocus.Focus();
					return elementToFocus as UIElement;
				}

				// For each visual, its recorded focused element is preferred, then the visual
				// itself; the first success wins.
				foreach (UIElement e in element.GetVisuals<UIElement>())
				{
					elementToFocus = System.Windows.Input.FocusManager.GetFocusedElement(e);
					if (elementToFocus != null && elementToFocus.Focusable)
					{
						elementToFocus.Focus();
						return elementToFocus as UIElement;
					}
					else if (e.Focusable)
					{
						e.Focus();
						return e;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Creates an Image that contains the rendering of a specified UIElement.
		/// </summary>
		/// <param name="element">Represents an UIElement to be rendered to an Image.</param>
		/// <returns>An Image that displays the rendering of the specified UIElement.</returns>
		public static Image ToImage(this UIElement element)
		{
			double width  = element.RenderSize.Width;
			double height = element.RenderSize.Height;

			// Pixel size is the rounded render size, so 100.4 x 20.6 gives 100 x 21; drawing
			// through a VisualBrush at the origin keeps the element's own offset out of the image.
			RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)Math.Round(width), ((int)Math.Round(height)), 96, 96, PixelFormats.Default);
			DrawingVisual drawingVisual = new DrawingVisual();

			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				VisualBrush brush = new VisualBrush(element);
				drawingContext.DrawRectangle(brush, null, new Rect(new Point(), new Size(width, height)));
			}

			renderBitmap.Render(drawingVisual);
			
			return new Image { Source = renderBitmap };
		}
	}
}
