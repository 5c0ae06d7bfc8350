/*
 * Plain float rectangle with a position (x, y) and a size (w, h).
 */
using UnityEngine;

namespace rhyme {
    public struct zenderiaRectF {
        public float x;
        public float y;
        public float w;
        public float h;

        public zenderiaRectF(float x_, float y_, float w_, float h_) {
            x = x_;
            y = y_;
            w = w_;
            h = h_;
        }
    }
}
