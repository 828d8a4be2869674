/*
 * Builds a castle of rocks on the ground. Build spawns a Castle and hands off to a layout for 9,
 * 12 or 15 rocks; any other count leaves the castle empty. Each layout levels a base through
 * PrepareCastleBase, stacks rows of full-size rocks and tops them with three half-size ones.
 * PutRock spawns every rock under the static Castle and registers it there, so Build must run
 * first, and PutRock uses whichever Castle the last Build stored.
 */
using Scorched.Core;
using CyviLin.Util;
using UnityEngine;

namespace Scorched.Scenes.Battle
{
    public static class CastleBuilder
    {
        private const int W = 20;
        private const int H = 20;
        private const int W2 = W/2;
        private const int W3 = W*3/10;
        private const int W4 = W/4;
        private const int H2 = H/2;
        private const int H3 = H*3/10;
        private const int H4 = H/4;
        /*        1 9_0_2
                  0.5
                  6891011
                  0.5
                  3 4   5
           base:      7  */

        private static Castle Castle { get; set;}


        public static void Build(int boxCount, int position) {
            Castle = ObjectPool.Instance.Spawn<Castle>("Castle", Ground.Instance.transform);
            switch (boxCount) {
                case 9 : {
                    Build9(position);
                    break;
                }
                case 12 : {
                    Build12(position);
                    break;
                }
                case 15 : {
                    Build15(position);
                    break;
                }
            }
        }

        private static int PrepareCastleBase(int x,int baseWidth) {
            // The base is levelled to the higher of its two edges. With base width 60 around x
            // 300, heights of 40 at x 270 and 55 at x 330 give 55.
            int hl = Ground.Instance.GetHeightAt(x-baseWidth/2);
            int hr = Ground.Instance.GetHeightAt(x+baseWidth/2);
            int h = hl>hr?hl:hr;
            Ground.Instance.PrepareUnitBase(x,h,baseWidth);
            Castle.transform.localPosition = Vector3.zero;
            return h;
        }


        private static void Build9(int position) {
            // position is a percentage of the ground width: with Width 1000 and position 30, the
            // castle is centred at x 300.
            int x = (int)(Ground.Instance.Width * position / 100f);
            int h = PrepareCastleBase(x,3*H);
            // For a base at height 100, the full rows sit at 109 and 129 and the half-size top row
            // at 144, since H2-1 is 9 and H-H4 is 15.
            h += H2-1;
            PutRock(x,h);                //0
            PutRock(x+W,h);              //2
            PutRock(x-W,h);              //1
            h += H;
            PutRock(x,h);                //5
            PutRock(x+W,h);              //3
            PutRock(x-W,h);              //4
            h += H-H4;
            PutRock(x,h,1.0f/2f);              //_     
            // The half-size side rocks sit 25 (W+W4) to each side of the centre one.
            PutRock(x+W+W4,h,1.0f/2f);              //0     
            PutRock(x-W-W4,h,1.0f/2f);              //1     
        }

        private static void Build12(int position) {
            int x = (int)(Ground.Instance.Width * position / 100f);
            int h = PrepareCastleBase(x,3*H);
            h += H2-1;
            PutRock(x,h);                //0
            PutRock(x+W,h);              //2
            PutRock(x-W,h);              //1
            h += H;
            PutRock(x,h);                //5
            PutRock(x+W,h);              //3
            PutRock(x-W,h);              //4
            h += H;
            PutRock(x,h);                //8
            PutRock(x+W,h);              //6
            PutRock(x-W,h);              //7
            h += H-H4;
            PutRock(x,h,1.0f/2f);              //_    
            PutRock(x+W+W4,h,1.0f/2f);              //0    
            PutRock(x-W-W4,h,1.0f/2f);              //1    
        }

        private static void Build15(int position) {
            int x = (int)(Ground.Instance.Width * position / 100f);
            int h = PrepareCastleBase(x,4*H);
            // With four columns the centres sit at x-30, x-10, x+10 and x+30, which is why the
            // base is widened to 80.
            int x1 = x-W/2;
            int x2 = x+W/2; 
            h += H2-1;
            PutRock(x1-W,h);       //0
            PutRock(x1,h);         //1
            PutRock(x2,h);         //2
            PutRock(x2+W,h);       //3
            h += H;
            PutRock(x1-W,h);         //5
            PutRock(x1,h);         //4
            PutRock(x2,h);         //8
            PutRock(x2+W,h);       //6
            h += H;
            PutRock(x1-W,h);       //7
            PutRock(x1,h);         //11
            PutRock(x2,h);         //9
            PutRock(x2+W,h);       //10
            h += H-H4;
            PutRock(x,h,1.0f/2f);
            PutRock(x+W+W4,h,1.0f/2f);        //0        
            PutRock(x-W-W4,h,1.0f/2f);        //1        
        }


        private static void PutRock(int x, int y, float scale=1f) {
            CastleRock rock = ObjectPool.Instance.Spawn<CastleRock>("CastleRock", Castle.transform);
            rock.Put(x, y, scale);
            Castle.Add(rock);
        }

    }
}
