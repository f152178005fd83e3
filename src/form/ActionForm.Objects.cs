/*
 * Turns the battle into a depth-sorted draw list and keeps the fighter, projectile and effect
 * lists it is built from. MakeZObjects first culls fighters and writes their paint rows through
 * UpdatePaintInfo. It then inserts scenery, the sun, fighters, projectiles, effects and pop
 * fighters into apdat_ through InsertGameObject. Each object gets its own depth key, so drawing
 * order comes from the keys and not from the insert order. The same lists feed the rest of the
 * form: AddFighter and RemoveFighter keep allFighters_, fighters_ by type, players_ and enemies_
 * together, and the lookups, ShotFlight, the effect adders and the state checks read them. Finish
 * empties all of them.
 */
namespace form {
    using bririlin.unity.graph;
    using bririlin.unity.math;
    using bririlin.unity.util;

    public partial class ActionForm : MyFormBase {
        /// <summary>
        /// sx and sy map stage coordinates to the screen. A stage x becomes sx + x, and the stage
        /// baseline sits BASELINE above the view's bottom, moved by camY.
        /// </summary>
        private void MakeZObjects(int camX, int camY, int viewX, int viewY, int viewWidth, int viewHeight, bririlin.unity.ui.Graphics g) {
            int fx;
            int fy;
            int fh;
            int bx;
            int by;
            int sx = viewX - camX;
            int sy = viewY + viewHeight - BASELINE + camY;
            int i;
            int j;
            battle.Fighter pc;
            // The cull box is 60 wide, centred on the fighter's x, reaching 60 above its feet and
            // 5 below. Only fighters that pass get fresh paint rows. The others keep stage-space
            // paintX_ and paintY_ with no screen offset.
            for (i = 0; i < allFighters_.elementCount; i++) {
                pc = (battle.Fighter)allFighters_.elementData[i];
                fx = sx + (int)pc.x_;
                fy = sy - (int)pc.h_ - pc.GetAltitudeHeight();
                pc.draw_ = BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, fx - 30, fy - 60, 60, 65);
                if (!pc.draw_) {
                    fh = -pc.GetAltitudeHeight() - (int)pc.z_;
                    pc.paintX_ = (int)pc.x_;
                    pc.paintY_ = fh;
                    continue;
                }
                pc.UpdatePaintInfo(sx, sy);
            }
            // Pop fighters are culled the same way. A pop fighter outside the view keeps whatever
            // paint values it had before.
            for (j = 0; j < pop_.elementCount; j++) {
                pc = (battle.Fighter)pop_.elementData[j];
                fx = sx + (int)pc.x_;
                fy = sy - (int)pc.h_ - pc.GetAltitudeHeight();
                pc.draw_ = BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, fx - 30, fy - 60, 60, 65);
                if (!pc.draw_) {
                    continue;
                }
                pc.UpdatePaintInfo(sx, sy);
            }
            // Scenery is bucketed in 60-pixel columns. Only the columns under the view are walked,
            // clamped to bspList_. For example, camX 130 and width 240 give columns 2 through 6.
            int grdp = main.AppData.Clamp(camX / 60, 0, bspList_.Length - 1);
            int grdm = main.AppData.Clamp((camX + viewWidth) / 60, 0, bspList_.Length - 1);
            int sgObjZ = 0;
            int sgObjY = 0;
            int grd;
            for (grd = grdp; grd <= grdm; grd++) {
                foreach (int[] bspIndex in bspList_[grd]) {
                    // An object listed in several columns is drawn once per frame. Its slot 4 is
                    // stamped with drawCheckCount_, and that counter only advances after the
                    // scenery pass.
                    if (bspIndex[4] == drawCheckCount_) {
                        continue;
                    }
                    bspIndex[4] = drawCheckCount_;
                    data.StageObjectData sd = apdat_.stageObjectData_[bspIndex[0]];
                    // This is parallax. With scroll 1, bx equals the object's x. With scroll 2 and
                    // camX 200, bx is x + 100, so the object moves half as fast as the camera.
                    // Every object's scroll_ is a divisor here.
                    bx = bspIndex[1] + camX - (camX / sd.scroll_);
                    by = (-bspIndex[3] - bspIndex[2]) - camY + (camY / sd.scroll_) + sd.coord_[0];
                    // This is a horizontal cull in camera-relative space: brect_[0] is the left
                    // offset and brect_[2] the width.
                    if (bx + sd.brect_[0] + sd.brect_[2] < camX || camX + viewWidth < bx + sd.brect_[0]) {
                        continue;
                    }
                    // Each scroll step pushes the depth 3000 further back, and type 0 layers go
                    // another 1500 back. Other objects sort by their slot 2 and coord_[0], times
                    // 100. For example, scroll 1, slot 2 = 5 and coord 0 give -500.
                    int ti = (sd.scroll_ - 1) * -3000;
                    if (sd.type_ == 0) {
                        ti -= 1500;
                    } else {
                        ti += (-bspIndex[2] + sd.coord_[0]) * 100;
                    }
                    // A type 1 object fixes the sun's depth. When several are in view, the last
                    // one walked wins.
                    if (sd.type_ == 1) {
                        sgObjZ = ti;
                        sgObjY = sy + by;
                        int[] picInfo = apdat_.resStgObj_.seb[0].GetSprite(sd.image_[0], 1);
                        sgObjY += picInfo[7];
                    }
                    // && binds tighter than ||. So the plain day image is used in full morning, or
                    // at night ratio 0 when the object has no overlay.
                    if (morningRatio_ == 255 || nightRatio_ == 0 && sd.image_[1] == -1) {
                        apdat_.InsertGameObject(0, 17, -1, ti, 0, sd.image_[0], sx + bx, sy + by);
                        continue;
                    }
                    // At full night the night image is used. An object without one shows its day
                    // image with the extra value 128.
                    if (nightRatio_ == 255) {
                        if (sd.image_[2] != -1) {
                            apdat_.InsertGameObject(0, 17, -1, ti, 0, sd.image_[2], sx + bx, sy + by);
                        } else {
                            apdat_.InsertGameObject(0, 17, -1, ti, 0, sd.image_[0], sx + bx, sy + by, 0, -1, 128);
                        }
                        continue;
                    }
                    // During a morning transition the overlay is inserted at ti + 1, so it sorts
                    // right above the day image, and it is passed 1000 + sunsetRatio_.
                    if (isMorning_) {
                        apdat_.InsertGameObject(0, 17, -1, ti, 0, sd.image_[0], sx + bx, sy + by, 0, -1);
                        apdat_.InsertGameObject(0, 17, -1, ti + 1, 0, sd.image_[1], sx + bx, sy + by, 0, -1, 1000 + sunsetRatio_);
                        continue;
                    }
                    // An evening transition uses the night image, or the day image when there is
                    // none. The overlay above it falls back to the day image.
                    if (sd.image_[2] != -1) {
                        apdat_.InsertGameObject(0, 17, -1, ti, 0, sd.image_[2], sx + bx, sy + by, 0, -1);
                    } else {
                        apdat_.InsertGameObject(0, 17, -1, ti, 0, sd.image_[0], sx + bx, sy + by, 0, -1);
                    }
                    apdat_.InsertGameObject(0, 17, -1, ti + 1, 0, (sd.image_[1] == -1 ? sd.image_[0] : sd.image_[1]), sx + bx, sy + by, 0, -1, 1000 + sunsetRatio_);
                }
            }
            {
                int dt;
                // Minutes since night start, wrapped into 0..1439, then shifted by 12 hours around
                // the 24-hour clock.
                dt = showDate_ - TIMEZONE_NIGHT;
                if (dt < 0) {
                    dt += 24 * 60;
                }
                dt = (dt + 12 * 60) % (24 * 60);
                float sunAngle;
                // The angle is in degrees, a quarter degree per minute. At showDate_ equal to
                // TIMEZONE_NIGHT, dt becomes 720 and the angle 180.
                sunAngle = dt * 360f / (24 * 60);
                int sunDepth;
                sunDepth = 10;
                int sunX;
                // The sun sits at parallax depth 10, moving at a tenth of the camera's speed. It
                // circles the stage middle, minus 250, with radii 120 across and 90 up, and 100
                // above the baseline.
                sunX = viewX - (camX / sunDepth);
                int sunY;
                sunY = viewY + viewHeight - BASELINE + camY / sunDepth;
                float sunRX;
                sunRX = sunX + (stage_.distance_ / 2 - 250) / sunDepth + FastMath.Cos(sunAngle) * 120;
                float sunRY;
                sunRY = sunY - FastMath.Sin(sunAngle) * 90 - 100;
                // The sun's key is 2 above the last type 1 object's depth, plus 5000.
                apdat_.InsertGameObject(0, 13, -1, sgObjZ + 2 + 5000, 3, 0, (int)sunRX, (int)sunRY);
                // Advancing the counter here makes every scenery stamp from this frame stale for
                // the next one.
                drawCheckCount_++;
            }
            int aph;
            // Away from morning, the fighter and projectile alpha eases between 255 and 128 by
            // nightRatio_. A zero in save_.ints[2] forces full 255.
            aph = (!isMorning_ ? Graph.Easing(255, 128, 255, nightRatio_, 0) : 255);
            if (apdat_.save_.ints[2] == 0) {
                aph = 255;
            }
            // Fighters, projectiles and effects all get 5000 added to their keys, the same offset
            // the sun uses.
            int depthOffset = 5000;
            battle.Fighter cFi;
            int fi;
            // Only fighters that passed the cull are drawn. A paint row owner of -1 is replaced by
            // the fighter's index in allFighters_. UpdatePaintInfo sets it back to -1 on each
            // frame.
            for (fi = 0; fi < allFighters_.elementCount; fi++) {
                cFi = (battle.Fighter)allFighters_.elementData[fi];
                if (!cFi.draw_) {
                    continue;
                }
                fx = sx + (int)cFi.x_;
                fy = sy - (int)cFi.h_ - (int)cFi.z_ - cFi.GetAltitudeHeight();
                for (int pBone = 0; pBone < cFi.paintNum_; pBone++) {
                    int[] bInfo;
                    bInfo = cFi.paintInfo_[pBone];
                    if (bInfo[1] == -1) {
                        bInfo[1] = fi;
                    }
                    apdat_.InsertGameObject(0, bInfo[0], bInfo[1], bInfo[2] + depthOffset, bInfo[3], bInfo[4], bInfo[5], bInfo[6], 0, bInfo[8], aph);
                }
                // The fukidashiNo_ sprite appears once fukidashiDelay_ has run down. It sorts one
                // step above the body row, whose depth is in paintInfo_[0][2], and sits 25 pixels
                // higher.
                if (cFi.fukidashiNo_ != -1 && cFi.fukidashiDelay_ <= 0) {
                    int fuX;
                    fuX = cFi.paintX_ + sx;
                    int fuY;
                    fuY = cFi.paintY_ + sy - 25;
                    apdat_.InsertGameObject(0, 0, -1, cFi.paintInfo_[0][2] + 1 + depthOffset, 14, cFi.fukidashiNo_, fuX, fuY, 0, cFi.fukidashiTime_);
                }
            }
            battle.Flight pf;
            int pi;
            // The sprite frame depends on the flight data type. Types 1 and 5 loop through the
            // whole seb. Type 4 shows frame 1 in mode 0, else frame 0. Type 0 spins in mode 1,
            // shows frame 3 in mode 2, and otherwise picks its frame by vertical speed.
            for (pi = 0; pi < flights_.elementCount; pi++) {
                pf = (battle.Flight)flights_.elementData[pi];
                int pfx;
                pfx = (int)pf.x_ + sx;
                int pfy;
                pfy = (int)(-pf.z_ - pf.h_) + sy;
                data.FlightData flightData;
                flightData = apdat_.flightData_[pf.modelId_];
                int fno;
                fno = 0;
                if (flightData.type_ == 1 || flightData.type_ == 5) {
                    fno = pf.frame_ % apdat_.resFlight_.seb[flightData.sebL_].GetMaxFrame();
                }
                if (flightData.type_ == 4) {
                    if (pf.mode_ == 0) {
                        fno = 1;
                    } else {
                        fno = 0;
                    }
                }
                if (flightData.type_ == 0) {
                    if (pf.mode_ == 1) {
                        // Spinning uses frames 4 to 11. Shots flying left run the cycle backwards:
                        // frame_ 0 gives 11 - 3 = 8.
                        if (pf.toDir_ == 1) {
                            fno = 4 + pf.frame_ % 8;
                        } else {
                            fno = 11 - (pf.frame_ + 3) % 8;
                        }
                    } else if (pf.mode_ == 2) {
                        fno = 3;
                    } else if (pf.vh_ >= 2) {
                        fno = 1;
                    } else if (pf.vh_ <= -2) {
                        fno = 2;
                    }
                }
                int fSeb;
                // toDir_ 1 means moving right, the same sense as a fighter's dir_, and takes
                // sebR_. Anything else takes sebL_.
                fSeb = (pf.toDir_ != 1 ? flightData.sebL_ : flightData.sebR_);
                short[] boundingRect;
                boundingRect = apdat_.resFlight_.seb[fSeb].GetBoundingRect(fno);
                // Projectiles are culled by the sprite's own bounding rect for the chosen frame.
                if (!BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, pfx + boundingRect[0], pfy + boundingRect[1], boundingRect[2], boundingRect[3])) {
                    continue;
                }
                apdat_.InsertGameObject(0, 15, -1, (int)(-pf.z_ + 1) * 100 + 60 + depthOffset, fSeb, fno, pfx, pfy, 0, flightData.image_, aph);
                // The shadow is a flat line on the ground at -z. It is 15 wide for type 0, pulled
                // left when flying right so it trails behind. Other types get 4 wide, starting 2
                // left. Its 1000-offset alpha fades out as the shot climbs to 100.
                int clx;
                clx = pfx;
                int fnox;
                fnox = 0;
                if (flightData.type_ == 0) {
                    fnox = 15;
                    if (pf.toDir_ == 1) {
                        clx -= fnox;
                    }
                } else {
                    clx -= 2;
                    fnox = 4;
                }
                int shy;
                shy = 0;
                int shadowY;
                shadowY = (int)(-pf.z_ - shy) + sy;
                apdat_.InsertGameObject(0, 18, -1, (int)(-pf.z_ + 1 - 60) * 100 + depthOffset, bririlin.unity.ui.Graphics.GetColorOfRGB(72, 52, 52), 0, BitUtil.Join((short)clx, (short)fnox), BitUtil.Join((short)(shadowY - 1), (short)1), 0, -1, 1000 + Graph.Easing(255, 0, 100, (int)pf.h_ - shy, 0));
                // States 0 to 3 count as war mode, and in war mode no trail is drawn.
                if (CheckWarMode()) {
                    continue;
                }
                // The trail points back towards last frame's position. vl is half the distance
                // moved and sets its length. For example, a move of 8 right gives vl 4 and ghosts
                // at 2 and 4 behind. Each ghost fades further and sorts lower.
                if (pf.x_ != pf.qx_ || pf.z_ != pf.qz_ || pf.h_ != pf.qh_) {
                    float vx;
                    vx = (pf.qx_ - pf.x_) / 2;
                    float vy;
                    vy = (pf.qh_ - pf.h_) / 2;
                    float vz;
                    vz = (pf.qz_ - pf.z_) / 2;
                    float vl;
                    vl = FastMath.Sqrt(vx * vx + vy * vy + vz * vz);
                    vx /= vl;
                    vy /= vl;
                    vz /= vl;
                    float flashX;
                    flashX = pf.x_;
                    float flashY;
                    flashY = pf.z_;
                    float flashH;
                    flashH = pf.h_;
                    int flashS;
                    flashS = 2;
                    int flashP;
                    for (flashP = 0; flashP < vl; flashP += flashS) {
                        flashX += vx * flashS;
                        flashH += vy * flashS;
                        flashY += vz * flashS;
                        int flashA;
                        flashA = Graph.Easing(aph / 2, 10, (int)vl, flashP, 0);
                        apdat_.InsertGameObject(0, 15, -1, (int)((-flashY + 1) * 100) + 60 - flashP + depthOffset, fSeb, fno, (int)flashX + sx, (int)(-flashY - flashH) + sy, 0, flightData.image_, flashA);
                    }
                }
            }
            // Effects are walked from last to first. Each entry is object[] {int[] info, optional
            // frame list}. The info holds kind, x, y, depth, a frame counter and a kind-specific
            // value in slot 5. Kinds 6 and 9 are not drawn in this loop.
            for (int eff = effects_.elementCount - 1; eff >= 0; eff--) {
                object[] grp;
                grp = (object[])effects_.elementData[eff];
                int[] effInfo;
                effInfo = (int[])grp[0];
                int eFx;
                eFx = effInfo[1] + sx;
                int eFy;
                eFy = effInfo[2] + sy;
                // A damage number with a negative frame has not started yet. It stays fully opaque
                // through frame 14 and eases out over the next 5. It uses colour 37, or 33 when
                // critical, and rises as its frame grows.
                if (effInfo[0] == 0) {
                    if (effInfo[4] < 0) {
                        continue;
                    }
                    if (!BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, eFx - 30, eFy - 20, 60, 40)) {
                        continue;
                    }
                    int aph1;
                    aph1 = 255;
                    if (effInfo[4] >= 15) {
                        aph1 = Graph.Easing(255, 0, 5, effInfo[4] - 15, 0);
                    }
                    int col;
                    col = 37;
                    if (effInfo[6] == 1) {
                        col = 33;
                    }
                    eFy -= Graph.Easing(30, 55, 10, effInfo[4], 80);
                    if (apdat_.save_.ints[2] == 0) {
                        aph1 = 255;
                    }
                    apdat_.InsertGameObject(0, 14, -1, effInfo[3] + depthOffset, col, effInfo[5], eFx, eFy, 0, -1, aph1);
                    continue;
                }
                if (effInfo[0] == 1) {
                    int[] frInfo;
                    frInfo = (int[])grp[1];
                    short[] boundingRect;
                    // The frame counter divided by slot 6, the speed, indexes the frame list. With
                    // speed 2, counter 5 shows frInfo[2].
                    boundingRect = apdat_.resBody_.seb[effInfo[5]].GetBoundingRect(frInfo[effInfo[4] / effInfo[6]]);
                    if (!BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, eFx + boundingRect[0], eFy + boundingRect[1], boundingRect[2], boundingRect[3])) {
                        continue;
                    }
                    apdat_.InsertGameObject(0, 12, -1, effInfo[3] + depthOffset, effInfo[5], frInfo[effInfo[4] / effInfo[6]], eFx, eFy, 0);
                    continue;
                }
                // Kinds 2, 3 and 4 draw one resBattle_ sprite at the frame held in slot 4. Only
                // kind 4 takes the night alpha.
                if (effInfo[0] == 2) {
                    short[] boundingRect;
                    boundingRect = apdat_.resBattle_.seb[effInfo[5]].GetBoundingRect(effInfo[4]);
                    if (!BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, eFx + boundingRect[0], eFy + boundingRect[1], boundingRect[2], boundingRect[3])) {
                        continue;
                    }
                    apdat_.InsertGameObject(0, 13, -1, effInfo[3] + depthOffset, effInfo[5], effInfo[4], eFx, eFy, 0);
                    continue;
                }
                if (effInfo[0] == 3) {
                    short[] boundingRect;
                    boundingRect = apdat_.resBattle_.seb[effInfo[5]].GetBoundingRect(effInfo[4]);
                    if (!BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, eFx + boundingRect[0], eFy + boundingRect[1], boundingRect[2], boundingRect[3])) {
                        continue;
                    }
                    apdat_.InsertGameObject(0, 13, -1, effInfo[3] + depthOffset, effInfo[5], effInfo[4], eFx, eFy, 0);
                    continue;
                }
                if (effInfo[0] == 4) {
                    short[] boundingRect;
                    boundingRect = apdat_.resBattle_.seb[effInfo[5]].GetBoundingRect(effInfo[4]);
                    if (!BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, eFx + boundingRect[0], eFy + boundingRect[1], boundingRect[2], boundingRect[3])) {
                        continue;
                    }
                    apdat_.InsertGameObject(0, 13, -1, effInfo[3] + depthOffset, effInfo[5], effInfo[4], eFx, eFy, 0, -1, aph);
                    continue;
                }
                if (effInfo[0] == 5) {
                    // A torch is lifted by slot 6, which holds h times 100. Its own frames cycle 1
                    // to 4. Two more objects are placed at the torch sprite's anchor from
                    // GetSprite. Of those, the seb 9 sprite flips every 5 steps of save_.ints[24].
                    eFy -= effInfo[6] / 100;
                    if (!BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, eFx - 100, eFy - 100, 200, 200)) {
                        continue;
                    }
                    int fno;
                    fno = 1 + effInfo[4] % 4;
                    apdat_.InsertGameObject(0, 13, -1, effInfo[3] + depthOffset, effInfo[5], fno, eFx, eFy, 0, -1, aph);
                    int[] pInfo;
                    pInfo = apdat_.resBattle_.seb[effInfo[5]].GetSprite(fno, 0);
                    fno = apdat_.save_.ints[24] / 5 % 2;
                    apdat_.InsertGameObject(0, 13, -1, effInfo[3] + 1 + depthOffset, 9, fno, eFx + pInfo[6], eFy + pInfo[7], 0, -1);
                    apdat_.InsertGameObject(0, 19, -1, effInfo[3] + 5000 + depthOffset, -1, apdat_.save_.ints[24], eFx + pInfo[6], eFy + pInfo[7], 0, 0);
                    continue;
                }
                // A heal number works like a damage number with colour 45 and a shorter rise.
                if (effInfo[0] == 8) {
                    if (!BririlinMath.CheckHitRect(viewX, viewY, viewWidth, viewHeight, eFx - 30, eFy - 20, 60, 40)) {
                        continue;
                    }
                    int aph2;
                    aph2 = 255;
                    if (effInfo[4] >= 15) {
                        aph2 = Graph.Easing(255, 0, 5, effInfo[4] - 15, 0);
                    }
                    int col;
                    col = 45;
                    eFy -= Graph.Easing(30, 40, 10, effInfo[4], 80);
                    if (apdat_.save_.ints[2] == 0) {
                        aph2 = 255;
                    }
                    apdat_.InsertGameObject(0, 14, -1, effInfo[3] + depthOffset, col, effInfo[5], eFx, eFy, 0, -1, aph2);
                    continue;
                }
                // Kinds 7 and 10 follow the fighter whose id is in slot 5, including its ride
                // height. When no fighter has that id, nothing is drawn.
                if (effInfo[0] == 7) {
                    battle.Fighter ef;
                    ef = GetFighter(effInfo[5]);
                    if (ef != null) {
                        int efx;
                        efx = (int)ef.x_;
                        int efz;
                        efz = (int)ef.z_;
                        int efh;
                        efh = (int)ef.h_ + ef.GetAltitudeHeight() + ef.GetRideAltitude();
                        apdat_.InsertGameObject(0, 13, -1, (-efz + 1) * 100 + 40 + depthOffset, 24, effInfo[4], efx + sx, -efz - efh + sy);
                        continue;
                    }
                    continue;
                }
                if (effInfo[0] == 10) {
                    battle.Fighter ef;
                    ef = GetFighter(effInfo[5]);
                    if (ef != null) {
                        int efx;
                        efx = (int)ef.x_;
                        int efz;
                        efz = (int)ef.z_;
                        int efh;
                        efh = (int)ef.h_ + ef.GetAltitudeHeight() + ef.GetRideAltitude();
                        apdat_.InsertGameObject(0, 13, -1, (-efz + 2) * 100 + 50 + depthOffset, 30, effInfo[4], efx + sx, -efz - efh + sy);
                        continue;
                    }
                    continue;
                }
                // Power-up effects take their seb from slot 3 and wait while their frame is
                // negative. Unlike the other followers, they ignore the ride altitude.
                if (effInfo[0] == EFFID_POWERUP) {
                    if (effInfo[4] < 0) {
                        continue;
                    }
                    battle.Fighter ef;
                    ef = GetFighter(effInfo[5]);
                    if (ef != null) {
                        int efx;
                        efx = (int)ef.x_;
                        int efz;
                        efz = (int)ef.z_;
                        int efh;
                        efh = (int)ef.h_ + ef.GetAltitudeHeight();
                        apdat_.InsertGameObject(0, 13, -1, (-efz + 1) * 100 + 50 + depthOffset, effInfo[3], effInfo[4], efx + sx, -efz - efh + sy);
                        continue;
                    }
                    continue;
                }
                if (effInfo[0] == EFFID_SKILLICON) {
                    if (effInfo[4] < 0) {
                        continue;
                    }
                    battle.Fighter ef;
                    ef = GetFighter(effInfo[5]);
                    if (ef != null) {
                        int efx;
                        efx = (int)ef.x_;
                        int efz;
                        efz = (int)ef.z_;
                        int efh;
                        efh = (int)ef.h_ + ef.GetAltitudeHeight() + ef.GetRideAltitude();
                        // The skill icon rises 20 pixels over 6 frames. Its depth drops one per
                        // frame.
                        apdat_.InsertGameObject(0, 4, -1, (-efz + 1) * 100 + 60 - effInfo[4] + depthOffset, 20, effInfo[3], efx + sx - 7, -efz - efh + sy - 30 - Graph.Easing(0, 20, 6, effInfo[4], 80));
                        continue;
                    }
                    continue;
                }
                if (effInfo[0] == EFFID_SKILLNAME) {
                    if (effInfo[4] < 0) {
                        continue;
                    }
                    battle.Fighter ef;
                    ef = GetFighter(effInfo[5]);
                    if (ef != null) {
                        int efx;
                        efx = (int)ef.x_;
                        int efz;
                        efz = (int)ef.z_;
                        int efh;
                        efh = (int)ef.h_ + ef.GetAltitudeHeight() + ef.GetRideAltitude();
                        int aph3;
                        aph3 = 255;
                        // The skill name holds full alpha to frame 7, then fades over 3 frames and
                        // rises half a pixel per frame. A zero in save_.ints[2] keeps it opaque.
                        if (effInfo[4] > 7) {
                            aph3 = 1000 + Graph.Easing(255, 0, 3, effInfo[4] - 7, 0);
                        }
                        if (apdat_.save_.ints[2] == 0) {
                            aph3 = 255;
                        }
                        apdat_.InsertGameObject(0, 13, -1, (-efz + 3) * 100 + 50 - effInfo[4] + depthOffset, 32, effInfo[3], efx + sx, -efz - efh + sy - 30 - effInfo[4] / 2, 0, -1, aph3);
                        continue;
                    }
                    continue;
                }
            }
            battle.Fighter pFi;
            // Pop fighters are drawn last, and their owner ids start at 1000 so they stay apart
            // from allFighters_ indexes.
            for (int jFi = 0; jFi < pop_.elementCount; jFi++) {
                pFi = (battle.Fighter)pop_.elementData[jFi];
                if (!pFi.draw_) {
                    continue;
                }
                for (int pBone = 0; pBone < pFi.paintNum_; pBone++) {
                    int[] bInfo;
                    bInfo = pFi.paintInfo_[pBone];
                    if (bInfo[1] == -1) {
                        bInfo[1] = 1000 + jFi;
                    }
                    apdat_.InsertGameObject(0, bInfo[0], bInfo[1], bInfo[2] + depthOffset, bInfo[3], bInfo[4], bInfo[5], bInfo[6], 0, bInfo[8], aph);
                }
            }
        }

        public override bool Resume() {
            base.Resume();
            return true;
        }

        /// <summary>
        /// Each system-managed fighter is disposed, dropping its script, character and form links,
        /// before the shared lists are emptied. The screen orientation is reset only when frmGame_
        /// is no longer among the managed forms.
        /// </summary>
        public override bool Finish() {
            base.Finish();
            if (system_managed_fighters_ != null) {
                for (int i = 0; i < system_managed_fighters_.Length; i++) {
                    var c = system_managed_fighters_[i];
                    c.Dispose();
                    system_managed_fighters_[i] = null;
                }
                system_managed_fighters_ = null;
            }
            if (allFighters_ != null) {
                allFighters_.RemoveAllElements();
            }
            if (fighters_ != null) {
                for (int i = 0; i < fighters_.Length; i++) {
                    fighters_[i] = null;
                }
            }
            fighters_ = null;
            if (flights_ != null) {
                flights_.RemoveAllElements();
            }
            if (enemies_ != null) {
                enemies_.RemoveAllElements();
            }
            if (players_ != null) {
                players_.RemoveAllElements();
            }
            if (script_ != null) {
                script_.RemoveAllElements();
            }
            if (effects_ != null) {
                effects_.RemoveAllElements();
            }
            if (pop_ != null) {
                pop_.RemoveAllElements();
            }
            if (villagers_ != null) {
                for (int i = 0; i < villagers_.Length; i++) {
                    villagers_[i] = null;
                }
            }
            villagers_ = null;
            stageChips_ = null;
            bspList_ = null;
            warGrid_ = null;
            shotAsigarus_ = null;
            shotAsigaruCamera_ = null;
            tacticsList_ = null;
            tacticsTable_ = null; 
            tacticsCurrent_ = null;
            tacticsFrame_ = null;
            tacticsIconPosition_ = null;
            tacticsPowerUpEffect_ = null;
            corpsInfoSkills_ = null;
            corpsInfoFighters_ = null;
            stage_ = null;
            if (formMan_.GetFormIndex(apdat_.frmGame_) == -1) {
                app_.ResetOrientation();
            }
            return true;
        }

        /// <summary>
        /// The soft label is set from the new state before anything else. It is skipped during a
        /// fade.
        /// </summary>
        public void ChangeState(int state) {
            SetStateSoftLabel(state);
            frame_ = 0;
            warMode_ = 0;
            mode_ = 0;
            // Entering state 1 sets flag bits 1 and 2 on every fighter and drops their scripts. It
            // copies soldierPower_ row by row into soldierPowerShow_ and centres the camera. For
            // example, distance 1000 and VIEW_W 240 give camX_ 380. After the first turn, pets are
            // erased and the formation is reset first.
            if (state == 1) {
                if (warTurn_ > 0) {
                    ErasePet();
                    ResetFormation();
                }
                for (int i = 0; i < allFighters_.elementCount; i++) {
                    battle.Fighter f;
                    f = (battle.Fighter)allFighters_.elementData[i];
                    f.flag_ |= 3;
                    if (f.script_.elementCount > 0) {
                        f.script_.RemoveAllElements();
                    }
                }
                for (int i = 0; i < soldierPower_.Length; i++) {
                    java.lang.JSystem.Arraycopy(soldierPower_[i], 0, soldierPowerShow_[i], 0, soldierPower_[i].Length);
                }
                currentFighter_ = -1;
                currentFighterFrame_ = 0;
                camX_ = stage_.distance_ / 2 - VIEW_W / 2;
            }
            dialog_ = null;
            state_ = state;
        }

        public void SetStateSoftLabel() {
            SetStateSoftLabel(state_);
        }

        /// <summary>
        /// softLabels_ holds one {menu, back} row per state. A null row leaves the current labels
        /// alone.
        /// </summary>
        public void SetStateSoftLabel(int state) {
            if (fadeType_ != -1) {
                return;
            }
            int[] pos;
            pos = softLabels_[state];
            if (pos != null) {
                int menu;
                menu = pos[0];
                int back;
                back = pos[1];
                SetSoftLabel(menu, back);
            }
        }

        /// <summary>
        /// fighters_ is indexed by type_, and types 0 and 2 also join players_. Ids come from a
        /// counter that only grows, so an id is never reused.
        /// </summary>
        public void AddFighter(battle.Fighter fighter) {
            allFighters_.AddElement(fighter);
            fighters_[fighter.type_].AddElement(fighter);
            if (fighter.type_ == 0 || fighter.type_ == 2) {
                players_.AddElement(fighter);
            }
            fighter.id_ = fighterId_++;
        }

        /// <summary>
        /// Types other than 0 and 2 are taken out of enemies_, so a fighter must be removed with
        /// the same type_ it was added with.
        /// </summary>
        public void RemoveFighter(battle.Fighter fighter) {
            allFighters_.RemoveElement(fighter);
            fighters_[fighter.type_].RemoveElement(fighter);
            if (fighter.type_ == 0 || fighter.type_ == 2) {
                players_.RemoveElement(fighter);
            }
            else {
                enemies_.RemoveElement(fighter);
            }
        }

        public battle.Fighter GetHead() {
            return GetHead(false);
        }

        /// <summary>
        /// The head is the type 0 fighter with the largest x, since players face right. On a tie
        /// the first found wins. scriptEmptyOnly skips fighters still running commands. The result
        /// is null when no fighter qualifies.
        /// </summary>
        public battle.Fighter GetHead(bool scriptEmptyOnly) {
            float maxX;
            maxX = float.MinValue;
            battle.Fighter get;
            get = null;
            for (int i = 0; i < fighters_[0].elementCount; i++) {
                battle.Fighter pc;
                pc = (battle.Fighter)fighters_[0].elementData[i];
                if (scriptEmptyOnly && pc.script_.elementCount > 0) {
                    continue;
                }
                if (maxX < pc.x_) {
                    maxX = pc.x_;
                    get = pc;
                }
            }
            return get;
        }

        public battle.Fighter GetEnd() {
            return GetEnd(false);
        }

        /// <summary>
        /// This is the player rearmost: the smallest x among type 0 fighters, with the same filter
        /// and null result.
        /// </summary>
        public battle.Fighter GetEnd(bool scriptEmptyOnly) {
            float minX;
            minX = float.MaxValue;
            battle.Fighter get;
            get = null;
            for (int i = 0; i < fighters_[0].elementCount; i++) {
                battle.Fighter pc;
                pc = (battle.Fighter)fighters_[0].elementData[i];
                if (scriptEmptyOnly && pc.script_.elementCount > 0) {
                    continue;
                }
                if (minX > pc.x_) {
                    minX = pc.x_;
                    get = pc;
                }
            }
            return get;
        }

        public battle.Fighter GetHeadEnemy() {
            return GetHeadEnemy(false);
        }

        /// <summary>
        /// Enemies face left, so their head is the smallest x in enemies_.
        /// </summary>
        public battle.Fighter GetHeadEnemy(bool scriptEmptyOnly) {
            float minX;
            minX = float.MaxValue;
            battle.Fighter get;
            get = null;
            for (int i = 0; i < enemies_.elementCount; i++) {
                battle.Fighter pc;
                pc = (battle.Fighter)enemies_.elementData[i];
                if (scriptEmptyOnly && pc.script_.elementCount > 0) {
                    continue;
                }
                if (minX > pc.x_) {
                    minX = pc.x_;
                    get = pc;
                }
            }
            return get;
        }

        public battle.Fighter GetEndEnemy() {
            return GetEndEnemy(false);
        }

        /// <summary>
        /// The enemy rearmost is the largest x in enemies_.
        /// </summary>
        public battle.Fighter GetEndEnemy(bool scriptEmptyOnly) {
            float maxX;
            maxX = float.MinValue;
            battle.Fighter get;
            get = null;
            for (int i = 0; i < enemies_.elementCount; i++) {
                battle.Fighter pc;
                pc = (battle.Fighter)enemies_.elementData[i];
                if (scriptEmptyOnly && pc.script_.elementCount > 0) {
                    continue;
                }
                if (maxX < pc.x_) {
                    maxX = pc.x_;
                    get = pc;
                }
            }
            return get;
        }

        /// <summary>
        /// A linear search by id_. It returns null once the fighter has been removed, which is how
        /// effects lose a departed fighter.
        /// </summary>
        public battle.Fighter GetFighter(int id) {
            for (int i = 0; i < allFighters_.elementCount; i++) {
                battle.Fighter cFi;
                cFi = (battle.Fighter)allFighters_.elementData[i];
                if (cFi.id_ == id) {
                    return cFi;
                }
            }
            return null;
        }

        /// <summary>
        /// Players may command only when every fighter's script is empty and no targeted projectile
        /// is still in the air.
        /// </summary>
        internal bool CheckPlayerCommand() {
            for (int i = 0; i < allFighters_.elementCount; i++) {
                battle.Fighter f;
                f = (battle.Fighter)allFighters_.elementData[i];
                if (f.script_.elementCount > 0) {
                    return false;
                }
            }
            if (CheckFlight()) {
                return false;
            }
            return true;
        }

        public void AddEffectDamagePoint(int x, int y, int depth, int damage, bool critical) {
            effects_.AddElement(new object[] {
                new int[] {
                    0, 
                    x, 
                    y, 
                    depth, 
                    0, 
                    damage, 
                    critical ? 1 : 0
                }
            });
        }

        /// <summary>
        /// A negative frame delays the number. The draw loop skips it until its counter reaches
        /// zero.
        /// </summary>
        public void AddEffectDamagePoint(int x, int y, int depth, int damage, bool critical, int frame) {
            effects_.AddElement(new object[] {
                new int[] {
                    0, 
                    x, 
                    y, 
                    depth, 
                    frame, 
                    damage, 
                    critical ? 1 : 0
                }
            });
        }

        /// <summary>
        /// frames goes in the entry's second slot. speed is how many counter steps each frame
        /// lasts.
        /// </summary>
        public void AddEffectMotion(int x, int y, int depth, int seb, int[] frames, int speed) {
            effects_.AddElement(new object[] {
                new int[] {
                    1, 
                    x, 
                    y, 
                    depth, 
                    0, 
                    seb, 
                    speed
                }, 
                frames
            });
        }

        public void AddEffectDamage(int x, int y, int depth, int seb) {
            effects_.AddElement(new object[] {
                new int[] {
                    2, 
                    x, 
                    y, 
                    depth, 
                    0, 
                    seb
                }
            });
        }

        public void AddEffectExplosion(int x, int y, int depth, int seb) {
            effects_.AddElement(new object[] {
                new int[] {
                    3, 
                    x, 
                    y, 
                    depth, 
                    0, 
                    seb
                }
            });
        }

        public void AddEffectDust(int x, int y, int depth, int seb) {
            effects_.AddElement(new object[] {
                new int[] {
                    4, 
                    x, 
                    y, 
                    depth, 
                    0, 
                    seb
                }
            });
        }

        /// <summary>
        /// Slot 6 stores h times 100, which the draw loop divides back. Slot 7 is not read by the
        /// draw loop.
        /// </summary>
        public void AddEffectTorch(int x, int y, int depth, int seb, int h) {
            effects_.AddElement(new object[] {
                new int[] {
                    5, 
                    x, 
                    y, 
                    depth, 
                    0, 
                    seb, 
                    h * 100, 
                    1000
                }
            });
        }

        /// <summary>
        /// Power and tactics entries put other values in slots 3 to 6 and are not drawn by
        /// MakeZObjects.
        /// </summary>
        public void AddEffectPower(int x, int y, int w, int frame) {
            effects_.AddElement(new object[] {
                new int[] {
                    6, 
                    x, 
                    y, 
                    w, 
                    frame
                }
            });
        }

        public void AddEffectHeal(int fighterId) {
            effects_.AddElement(new object[] {
                new int[] {
                    7, 
                    0, 
                    0, 
                    0, 
                    0, 
                    fighterId
                }
            });
        }

        public void AddEffectHealPoint(int x, int y, int depth, int heal) {
            effects_.AddElement(new object[] {
                new int[] {
                    8, 
                    x, 
                    y, 
                    depth, 
                    0, 
                    heal
                }
            });
        }

        public void AddEffectTactics(int x, int y, int icon, int frame, int vx, int vy) {
            effects_.AddElement(new object[] {
                new int[] {
                    9, 
                    x, 
                    y, 
                    icon, 
                    frame, 
                    vx, 
                    vy
                }
            });
        }

        public void AddEffectGuard(int fighterId) {
            effects_.AddElement(new object[] {
                new int[] {
                    10, 
                    0, 
                    0, 
                    0, 
                    0, 
                    fighterId
                }
            });
        }

        public void AddEffectPowerUp(int fighterId, int seb, int frame) {
            effects_.AddElement(new object[] {
                new int[] {
                    EFFID_POWERUP, 
                    0, 
                    0, 
                    seb, 
                    frame, 
                    fighterId
                }
            });
        }

        public void AddEffectSkillIcon(int fighterId, int frame, int skillIcon) {
            effects_.AddElement(new object[] {
                new int[] {
                    EFFID_SKILLICON, 
                    0, 
                    0, 
                    skillIcon, 
                    frame, 
                    fighterId
                }
            });
        }

        public void AddEffectSkillName(int fighterId, int frame, int name) {
            effects_.AddElement(new object[] {
                new int[] {
                    EFFID_SKILLNAME, 
                    0, 
                    0, 
                    name, 
                    frame, 
                    fighterId
                }
            });
        }

        /// <summary>
        /// In war mode the shot flies at half speed. Flight derives its arc from the frame count,
        /// so the shot goes twice as high. For example, 120 away at speed 6 takes 20 frames and
        /// starts climbing at 5. At speed 3 it takes 40 frames and starts at 10.
        /// </summary>
        public battle.Flight ShotFlight(battle.Fighter shooter, int model, float x, float y, float h, int toDir, battle.Fighter target, int offense, bool critical) {
            data.FlightData flightData;
            flightData = apdat_.flightData_[model];
            float effectSpeed;
            effectSpeed = flightData.speed_;
            if (CheckWarMode()) {
                effectSpeed /= 2;
            }
            battle.Flight flight;
            flight = new battle.Flight(shooter, model, x, y, h, toDir, target, offense, critical, effectSpeed);
            flights_.AddElement(flight);
            return flight;
        }

        /// <summary>
        /// One full timeMax_ spans 12 hours, wrapped to a day. For example, start 1080, timeMax_
        /// 100 and time 50 give 1080 + 360 = 1440, which wraps to 0.
        /// </summary>
        private void SetTime(int time) {
            time_ = time;
            date_ = (startDate_ + time_ * (12 * 60) / timeMax_) % (24 * 60);
        }

        private bool CheckMorning() {
            return CheckMorning(date_);
        }

        /// <summary>
        /// Morning runs from TIMEZONE_MORNING inclusive up to TIMEZONE_NIGHT exclusive.
        /// </summary>
        private bool CheckMorning(int date) {
            return TIMEZONE_MORNING <= date && date < TIMEZONE_NIGHT;
        }

        /// <summary>
        /// Flight.Update clears target_ when the shot lands, so only shots still heading for a
        /// fighter count. A landed arrow that is still falling does not.
        /// </summary>
        public bool CheckFlight() {
            for (int i = 0; i < flights_.elementCount; i++) {
                battle.Flight flight;
                flight = (battle.Flight)flights_.elementData[i];
                if (flight.target_ != null) {
                    return true;
                }
            }
            return false;
        }

        private bool CheckWarMode() {
            return state_ == 0 || state_ == 1 || state_ == 2 || state_ == 3;
        }

        /// <summary>
        /// Every fighter goes back to its battle position with its action, target and counter
        /// reset. Type 0 faces right and all others face left. ClearScript also zeroes the wait
        /// counter.
        /// </summary>
        private void SetWarActionGroup(int order) {
            currentFighter_ = order;
            currentFighterFrame_ = 0;
            warMode_ = 1;
            warFrontLine_ = -1;
            warAttackTime_ = -1;
            warAttackCount_ = 0;
            main.AppData.ArrayInit(warDamage_, 0);
            main.AppData.ArrayInit(warDamageFrame_, 0);
            main.AppData.ArrayInit(soldierDamage_, 0);
            main.AppData.ArrayInit(soldierDamageFrame_, 0);
            for (int i = 0; i < allFighters_.elementCount; i++) {
                battle.Fighter f;
                f = (battle.Fighter)allFighters_.elementData[i];
                f.actTarget_ = -1;
                f.actType_ = -1;
                f.counterAttack_ = false;
                f.x_ = f.battleX_;
                f.z_ = f.battleZ_;
                if (f.type_ == 0) {
                    f.dir_ = 1;
                } else {
                    f.dir_ = 3;
                }
                f.ClearScript();
            }
        }

        /// <summary>
        /// x and z are clamped into warGrid_, with rows by z and columns by x. The returned array
        /// is shared and rewritten by the next call, so callers must read it before calling again.
        /// </summary>
        internal int[] GetGrid(int x, int z) {
            int[] r;
            r = getGrid_result;
            r[0] = main.AppData.Clamp(x, 0, warGrid_[0].Length - 1);
            r[1] = main.AppData.Clamp(z, 0, warGrid_.Length - 1);
            return r;
        }

        internal int GetGridX(int x) {
            return main.AppData.Clamp(x, 0, warGrid_[0].Length - 1);
        }
    }
}
