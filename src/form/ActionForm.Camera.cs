/*
 * Turns touch input into camera state for this form by keeping a short history of drag deltas,
 * turning a tap with no drag into a select key press, and mapping pinch input to a zoom scale. The
 * scale is a percentage, with 100 meaning 1:1, and the size getters below divide the on-screen
 * view by it to get game units.
 */
using UnityEngine;
using java.lang;
using main;
using bririlin.unity.util;
using bririlin.unity.surface;
namespace form
{
    public partial class ActionForm:MyFormBase
    {
        public void OnTouchCamera(int type,int v,TouchEvent e)
        {
            int[] tmpi=null;
            int x=camX_+(int)e.x*100/scale_;
            int y=camY_+((int)e.y-VIEW_Y)*100/scale_;
            // Converts deltas to game units; for example, with scale_ 200 an e.dx of 10 becomes 5.
            float dx=e.dx*100/scale_;
            float dy=e.dy*100/scale_;
            switch(type)
            {
                case 0:
                {
                    touchCameraPoint_.RemoveAllElements();
                    buildDownX_=(int)e.x;
                    buildDownY_=(int)e.y;
                    buildLock_=true;
                    break;
                }
                case 8:
                {
                    // Moves that stay within 4 pixels of the down point are ignored while the lock
                    // is set, and once one goes further the lock clears and every later move is
                    // recorded.
                    if(buildLock_&&(JMath.Abs(buildDownX_-e.x)<4)
                        &&(JMath.Abs(buildDownY_-e.y)<4))
                    {
                        break;
                    }
                    buildLock_=false;
                    tmpi=null;
                    // The history holds at most 5 entries with the newest at index 0, and once
                    // full the last array is reused rather than a new one allocated.
                    if(touchCameraPoint_.Size()<5)
                    {
                        tmpi=new int[]{(int)(dx),(int)(dy)};
                    }
                    else
                    {
                        tmpi=(int[])touchCameraPoint_.LastElement();
                        tmpi[0]=(int)(dx);
                        tmpi[1]=(int)(dy);
                        touchCameraPoint_.RemoveElementAt(touchCameraPoint_.Size()-1);
                    }

                    touchCameraPoint_.InsertElementAt(tmpi,0);
                    break;
                }
                case 5:
                {
                    // Only a touch with no recorded drag counts as a select.
                    if(touchCameraPoint_.Size()==0)
                    {
                        canvas_.KeyClick(bririlin.unity.ui.Canvas.KEY_SELECT);
                    }
                    break;
                }
                case 1:
                {
                    break;
                }
                case 12:
                {
                    // The pinch value runs 40 above the maximum so that a dead zone sits at 100:
                    // 100 to 140 all map to 100, 170 maps to 130 and 240 maps to 200.
                    pinchScaleValue_=AppData.Clamp(
                            pinchScaleValue_+e.pinch,
                            GetScaleMin(),
                            GetScaleMax()+40);
                    int sc=pinchScaleValue_;
                    if(sc>100)
                    {
                        sc=AppData.ClampMin(sc-40,100);
                    }
                    SetScale(sc);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns one shared array that is overwritten on each call.
        /// </summary>
        private int[] GetScaleRange()
        {
            getScaleRange_tmp[0]=GetScaleMin();
            getScaleRange_tmp[1]=GetScaleMax();
            return getScaleRange_tmp;
        }
        private int GetScaleMin()
        {
            if(view_.GetGameWidth()>240)
            {
                return 75;
            }
            return 60;
        }
        private int GetScaleMax()
        {
            return 200;
        }

        private void SetScale(int scale)
        {
            int[] range=GetScaleRange();
            scale=AppData.Clamp(scale,range[0],range[1]);
            if(scale==scale_)
            {
                return;
            }
            scale_=scale;
        }

        public int GetGameWidth()
        {
            // Worked example: a width of 340 with VIEW_X 20 at scale 200 gives 160.
            return (view_.GetGameWidth()-VIEW_X)*100/scale_;
        }
        public int GetGameHeight()
        {
            return (view_.GetGameHeight()-VIEW_Y-BOTTOM_INFO_BAR)*100/scale_;
        }
        public int GetViewOffsetX()
        {
            return VIEW_X-camX_;
        }
        public int GetViewOffsetY()
        {
            return VIEW_Y-camY_;
        }
        public bool CheckFrameSkip()
        {
            return frameSkip_;
        }
    }
}
