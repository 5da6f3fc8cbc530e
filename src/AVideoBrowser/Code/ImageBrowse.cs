/*
 * Drives a full-screen image viewer for the Media Center UI. SetImagesList supplies a folder, file
 * names in it and a start index, and must run before SetImg, Next, Previous or ChangeMode, which
 * read that list and the screen ratio. Next and Previous move the index with wrap-around and
 * reload Img, while ChangeMode cycles the bound MinSize/MaxSize pair through three sizing modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALibrary.Code;
using Microsoft.MediaCenter.UI;


namespace AVideoBrowser.Code
{
   public class ImageBrowse : ModelItem
    {

       private Image _Img;
       /// <summary>
       /// _SizeHeight caps height at 768, _SizeWidth holds a width that ChangeMode sets from the
       /// screen, and _SizeReg is the zero lower bound used in mode 0.
       /// </summary>
       private Size _SizeHeight=new Microsoft.MediaCenter.UI.Size(0,768);
       private Size _SizeWidth=new Microsoft.MediaCenter.UI.Size(1365,0);
       private Size _SizeReg=new Microsoft.MediaCenter.UI.Size(0,0);
       private Size _MaxSize;
       private Size _MinSize;


       private int _ImgHeight;
       private int _ImgWidth;
       private decimal _Ratio;
       private decimal _WndHeight;
       private decimal _WndWidth;



       public Image Img
       {
           get { return _Img; }
           set { _Img = value; }
       }

       private int _ListImagesIndex;
       public int ListImagesIndex
       {
           get
           {
               return _ListImagesIndex;
           }

           set
           {
               _ListImagesIndex = value;
           }
       }

       private List<string> _ListImages;
       public List<string> ListImages
       {
           get
           {
               return _ListImages;
           }

           set 
           {
               _ListImages = value;
           }
       }


       private string _ListImagesFolder;

        public Size MaxSize
        {
            get { return _MaxSize; }
            set { _MaxSize = value; }
        }
        public Size MinSize
        {
            get { return _MinSize; }
            set { _MinSize = value; }
        }

        private int _Curmode;

        public ImageBrowse()
        {
            _MaxSize = _SizeHeight;
            _MinSize = _SizeReg;
        }
        public void SetImagesList(int aIndex, string AFolder, List<string> aList)
        {
            _ListImagesIndex = aIndex;
            _ListImagesFolder = AFolder;
            _ListImages = aList;
            // _Ratio is width over height as returned through the refs; ChangeMode uses it to pick
            // the wide width.
            ScreenUtil.GetScreenSize(ref _WndWidth, ref _WndHeight, 1);
            _Ratio = _WndWidth / _WndHeight;
        }

        public void SetDefaultImg(string aFilename)
        {
            // The default picture loads only when there is nothing to browse; otherwise this call
            // does nothing.
            if(_ListImages.Count==0)
            {
              if(Img!=null)
              {
                  Img.Dispose();
                  Img = null;
              }
              _Img =  new Image("file://" +aFilename);
            }
        }

        public void SetImg()
        {
        
            // An index outside the list leaves Img unchanged, yet the notification below still
            // fires.
            if (ListImagesIndex >= 0 && ListImages.Count > ListImagesIndex)
            {
                if (Img != null)
                {
                    Img.Dispose();
                    Img = null;
                }

                // The file is opened with System.Drawing only to read its pixel size for
                // ChangeMode, then disposed before the UI image is built from the same path.
                System.Drawing .Bitmap bmp= new System.Drawing.Bitmap(System.IO.Path.GetFullPath(_ListImagesFolder + "\\" + _ListImages[ListImagesIndex]));
                _ImgHeight=bmp.Height;
                _ImgWidth=bmp.Width;
                bmp.Dispose();

                _Img  = new Image("file://" + _ListImagesFolder + "\\" + _ListImages[ListImagesIndex]);
                
             }
            // The Img setter raises nothing, so this call is what makes bound UI refresh.
            this.FirePropertyChanged("Img");
        }

        public void Previous()
        {
            ListImagesIndex -= 1;
            // Wraps to the last image: with 5 images, index 0 becomes 4; on an empty list it
            // becomes -1 and SetImg loads nothing.
            if (ListImagesIndex < 0)
            {
                ListImagesIndex = ListImages.Count - 1;
            }
            SetImg();
        }

        public void Next()
        {
            ListImagesIndex += 1;
            // Wraps back to 0; on an empty list SetImg then loads nothing.
            if (ListImagesIndex >= ListImages.Count)
            {
                ListImagesIndex = 0;
            }
            SetImg();
        }


        public void ChangeMode(bool IsWideScreen)
        {
            // The current mode is read back from the size pair: (_SizeReg, _SizeHeight) is 0,
            // _SizeHeight for both is 1, anything else is 2.
            if(   MinSize==_SizeReg && MaxSize==_SizeHeight)
            {
                _Curmode=0;
            }
            else
                if (MinSize == _SizeHeight && MaxSize == _SizeHeight)
                {
                    _Curmode = 1;
                }
                else
                {
                    _Curmode=2;
                }

            // From mode 0, an image at least 768 pixels tall is treated as mode 1, so the step
            // below goes straight to mode 2.
            if(_Curmode==0)
            {
                if(_ImgHeight>=768)
                    _Curmode=1;
            }

            _Curmode++;
            if (_Curmode > 2)
                _Curmode = 0;

            if (IsWideScreen == false)
            {
                _SizeWidth.Width = 1023;
            }
            else
            {
                // Example: 1920x1080 gives about 1.78, so 1365; 1680x1050 gives 1.6, so 1228.
                if (_Ratio < 1.7m)
                {
                    _SizeWidth.Width = 1228;
                }
                else
                {
                    _SizeWidth.Width = 1365;
                }
            }


            switch (_Curmode)
            {

                
                case 0:
                    MinSize = _SizeReg;
                    MaxSize = _SizeHeight;
                    break;
                case 1:
                    MinSize = _SizeHeight;
                    MaxSize = _SizeHeight;
                    break;
                 case 2:
                    MinSize = _SizeWidth;
                    MaxSize = _SizeWidth;
                    break;
            }
            this.FirePropertyChanged("MaxSize");
            this.FirePropertyChanged("MinSize");
        }
    }
}
