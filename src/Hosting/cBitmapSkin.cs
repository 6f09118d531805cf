/*
 * Fits a Windows Forms form or button to a bitmap: it resizes the control, makes the bitmap its
 * background and clips it to a region built from the bitmap's size. Other control types are only
 * resized.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;//对API的访问权限
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Hosting
{
    class cBitmapSkin
    {
       
        //窗体15像素边，标题栏25，底部10的情况下
        public static void CreateControlRegion(Control ctl, Bitmap bmp)
        {
            
            // A null control or bitmap leaves everything unchanged.
            if (ctl == null || bmp == null)
                return;

            ctl.Width = bmp.Width;
            ctl.Height = bmp.Height;

            if (ctl is Form)
            {
                Form f = (ctl as Form);

                //与上面默认的无窗体边框时不同
                f.Width = f.Width + 15;
                // A form grows past the bitmap size, so a 200x100 bitmap gives 215x135, but the
                // region below still covers only 200x100 from the top-left.
                f.Height = f.Height + 35;

                f.FormBorderStyle = FormBorderStyle.None;//设置无窗体边框
                f.BackgroundImage = bmp;//设置窗体的背景图片为指定图片

                GraphicsPath forwardPath = CalculateControlGraphicsPath(bmp);

                f.Region = new System.Drawing.Region(forwardPath);//指定控件的 Region 属性为创建的 GraphicsPath对象
            }
            else if(ctl is Button )
            {
                Button but = (ctl as Button);
                
                // Clearing the text leaves only the image visible.
                but.Text = "";
                but.BackgroundImage = bmp;//设置窗体的背景图片为指定图片
                GraphicsPath forwardPath = CalculateControlGraphicsPath(bmp);
                but.Region = new System.Drawing.Region(forwardPath);//指定控件的 Region 属性为创建的 GraphicsPath对象
            }
        }
        //窗体无边框时使用
        private static GraphicsPath CalculateControlGraphicsPath(Bitmap bmp)
        {
            // The path is one rectangle, so the region ignores transparent pixels in the bitmap.
            GraphicsPath graphicsPath = new GraphicsPath();//创建 GraphicsPath
            graphicsPath.AddRectangle(new Rectangle(0, 0, bmp.Width, bmp.Height));//为 GraphicsPath 对象添加路径
            return graphicsPath;
        }
    }
}
