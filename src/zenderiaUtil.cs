/*
 * Static math and scene helpers for Unity: approximate and exact roots, rotations built from
 * zenderiaSinCos.Get, quaternion arithmetic, color blending, a quadratic curve, bit-flag updates,
 * recursive GameObject deletion and camera frustum planes. Most routines write results through out
 * or ref parameters instead of returning them. QuaternionZXY builds the same nine matrix
 * coefficients that RotateZXY applies and converts them to a quaternion. CalculateFrustumPlanes
 * reads the camera matrices, builds raw plane equations in two static scratch arrays and passes
 * each one through CalcPlane to normalize it. DeleteObjects and DeleteChildren call each other to
 * remove a hierarchy from the leaves up.
 */
namespace rhyme
{
    // Indexes of the six planes that CalculateFrustumPlanes writes.
    public enum FRUSTUM_PLANE
    {
        /// <summary>
        /// These values 0 to 5 are used as indexes into out_planes, so that array needs at least
        /// six elements.
        /// </summary>
        LEFT,
        RIGHT,
        BOTTOM,
        TOP,
        NEAR,
        FAR,
    }

    /// <summary>
    /// Every member is static; the only stored state is the two scratch arrays used by
    /// CalculateFrustumPlanes.
    /// </summary>
    public class zenderiaUtil
    {
        // 高速平方根
        public static float FastSqrt( float f )
        {
            // This gives a root estimate only if f and ui share storage in zenderiaBitKeep. Adding
            // and shifting halves the exponent, and there is no refinement step.
            zenderiaBitKeep.instance.f = f ;
            zenderiaBitKeep.instance.ui = (zenderiaBitKeep.instance.ui + 1065353216)>>1 ;
            return zenderiaBitKeep.instance.f ;
        }

        // 平方根
        public static float Sqrt( float f )
        {
            // Exact root computed in double precision; Magnitude uses this rather than FastSqrt.
            return (float)System.Math.Sqrt(f) ;
        }

        // 逆平方根
        public static float RSqrt( float f )
        {
            // Zero and negative inputs also return here, so the bit-level estimate below only sees
            // values of at least 0.00001.
            if( f < 0.00001f ) return 0 ;
            if( f > 100000 )
            {
                // Values over 100000 are first floored to a whole number and then scaled by
                // 0.00390625 (1/256). Because 1/sqrt(f/256) equals 16/sqrt(f), the last step
                // multiplies by 0.03125 (0.5/16) instead of 0.5. Example: f = 1000000 becomes
                // 3906.25, whose inverse root 0.016 divided by 16 is 0.001.
                f = (float)System.Math.Floor( f ) ;
                f *= 0.00390625f ;
                uint v = (uint)( 0xffffffffbe800000 - zenderiaBitKeep.conv( f ) ) >> 1 ;
                double t = zenderiaBitKeep.conv( v ) ;
                double o = f ;
                t = t * 1.47 - o * 0.47 * t * t * t ;
                t = ( 3.0 - t * t * o ) * 0.03125 * t ;
                return (float)t ;
            }
            else
            {
                uint v = (uint)( 0xffffffffbe800000 - zenderiaBitKeep.conv( f ) ) >> 1 ;
                double t = zenderiaBitKeep.conv( v ) ;
                double o = f ;
                t = t * 1.47 - o * 0.47 * t * t * t ;
                // This line has the form t * (3 - t*t*o) / 2, a Newton step for 1/sqrt(o), so the
                // result is still an approximation refined from the bit-level estimate.
                t = ( 3.0 - t * t * o ) * 0.5 * t ;
                return (float)t ;
            }
        }

        // ベクトルの長さを返す
        public static float Magnitude( UnityEngine.Vector3 v )
        {
            // Magnitude is exact while Normalize uses the approximate RSqrt, so a normalized
            // vector's Magnitude can differ slightly from 1.
            return Sqrt( v.x*v.x + v.y*v.y + v.z*v.z ) ;
        }

        // 単位ベクトルを返す
        public static UnityEngine.Vector3 Normalize( UnityEngine.Vector3 v )
        {
            // A zero vector gives inverse 0 and so a zero result; any vector whose squared length
            // is below 0.00001 also collapses to zero.
            float inverse = RSqrt( v.x*v.x + v.y*v.y + v.z*v.z ) ;
            UnityEngine.Vector3 normalized ;
            normalized.x = v.x * inverse ;
            normalized.y = v.y * inverse ;
            normalized.z = v.z * inverse ;
            return normalized ;
        }

        // ベクトルを回す
        public static void RotateZXY( ref UnityEngine.Vector3 vec, float z, float x, float y )
        {
            float a, b ;
            // Each Get call yields two values for one angle. The products inside Set form a 3x3
            // matrix whose first row multiplies vec.x, vec.y and vec.z for the new x, and so on.
            // All three arguments are evaluated from the old vec before Set writes, so updating in
            // place is consistent.
            zenderiaSinCos.Get( z, out a, out b ) ;
            float c, d ;
            zenderiaSinCos.Get( x, out c, out d ) ;
            float e, f ;
            zenderiaSinCos.Get( y, out e, out f ) ;
            vec.Set(
                vec.x * ( b * f + a * c * e ) + vec.y * ( -a * f + b * c * e ) + vec.z * ( d * e ),
                vec.x * ( a * d ) + vec.y * ( b * d ) + vec.z * ( -c ),
                vec.x * ( b * -e + a * c * f ) + vec.y * ( -a * -e + b * c * f ) + vec.z * ( d * f )
            ) ;
        }

        // Quaternionを回す
        public static void QuaternionZXY( out UnityEngine.Quaternion q, float z, float x, float y )
        {
            float a, b ;
            zenderiaSinCos.Get( z, out a, out b ) ;
            float c, d ;
            zenderiaSinCos.Get( x, out c, out d ) ;
            float e, f ;
            zenderiaSinCos.Get( y, out e, out f ) ;

            // These are RotateZXY's nine coefficients: the first letter names the input component
            // (a for x, b for y, c for z) and the suffix the output (r for x, u for y, f for z),
            // so ar, bu and cf form the diagonal.
            float ar = b * f + a * c * e ;
            float au = a * d ;
            float af = b * -e + a * c * f ;
            float br = -a * f + b * c * e ;
            float bu = b * d ;
            float bf = -a * -e + b * c * f ;
            float cr = d * e ;
            float cu = -c ;
            float cf = d * f ;

            // v is the matrix trace plus one, and v >= 1 means the trace is non-negative, so w is
            // taken from the root first. Otherwise the branch for the largest diagonal entry takes
            // that axis component from a root and derives the rest from off-diagonal sums and
            // differences. Example: if the nine values form the identity, v = 4, w = 1 and x, y, z
            // are 0.
            float v = ar + bu + cf + 1 ;
            if( v >= 1 )
            {
                v = Sqrt( v ) ;
                q.w = v * 0.5f ;
                v = 0.5f / v ;
                q.x = ( bf - cu ) * v ;
                q.y = ( cr - af ) * v ;
                q.z = ( au - br ) * v ;
            }
            else if( ar > bu && ar > cf )
            {
                // Example: a half turn about x has ar = 1 and bu = cf = -1, so the trace is -1,
                // this branch runs with root 2, q.x = 1 and the other three parts are 0.
                v = Sqrt( ar - bu - cf + 1 ) ;
                q.x = v * 0.5f ;
                v = 0.5f / v ;
                q.y = ( br + au ) * v ;
                q.z = ( cr + af ) * v ;
                q.w = ( bf - cu ) * v ;
            }
            else if( bu > ar && bu > cf )
            {
                v = Sqrt( bu - cf - ar + 1 ) ;
                q.y = v * 0.5f ;
                v = 0.5f / v ;
                q.z = ( cu + bf ) * v ;
                q.x = ( au + br ) * v ;
                q.w = ( cr - af ) * v ;
            }
            else
            {
                v = Sqrt( cf - ar - bu + 1 ) ;
                q.z = v * 0.5f ;
                v = 0.5f / v ;
                q.x = ( af + cr ) * v ;
                q.y = ( bf + cu ) * v ;
                q.w = ( au - br ) * v ;
            }
        }

        // Quaternionを回す
        public static void QuaternionZ( out UnityEngine.Quaternion q, float z )
        {
            float s, c ;
            zenderiaSinCos.Get( z, out s, out c ) ;
            // c + c + 2 equals 4 * cos^2(z/2), so the root is 2 * |cos(z/2)| and w becomes
            // |cos(z/2)|. Example: z = 0 gives v = 4, w = 1 and a z component of 0. This branch
            // covers cos z >= -0.5; the other takes the root of 2 - 2cos z = 4 * sin^2(z/2).
            float v = c + c + 2 ;
            if( v >= 1 )
            {
                v = Sqrt( v ) ;
                q.w = v * 0.5f ;
                v = 0.5f / v ;
                q.z = ( s + s ) * v ;
            }
            else
            {
                // Example: with s = 0 and c = -1, v = 2, so q.z = 1 and q.w = 0.
                v = Sqrt( 2 - c - c ) ;
                q.z = v * 0.5f ;
                v = 0.5f / v ;
                q.w = ( s + s ) * v ;
            }
            // Only z and w depend on the angle; x and y are zeroed so the rotation axis is z.
            q.x = 0 ;
            q.y = 0 ;
        }

        // Quaternionを初期化する
        public static void QuaternionInit( out UnityEngine.Quaternion q, ref UnityEngine.Vector3 axis, float rad )
        {
            float sin, cos ;
            // The angle is halved before Get because quaternion components carry half the rotation
            // angle. axis is used as given, not normalized, so q has unit length only if axis
            // does.
            zenderiaSinCos.Get( rad * 0.5f, out sin, out cos ) ;
            q.x = axis.x * sin ;
            q.y = axis.y * sin ;
            q.z = axis.z * sin ;
            q.w = cos ;
        }

        // Vectorを回す
        public static void QuaternionRotate( out UnityEngine.Vector3 out_vec, ref UnityEngine.Vector3 vec, ref UnityEngine.Quaternion q )
        {
            // Expands q * vec * conjugate(q) in two stages. These four temporaries are q times vec
            // as a pure quaternion: the one named w holds the x part, x the y part, y the z part
            // and z the scalar part. The next three lines multiply by the conjugate, which is why
            // q.x, q.y and q.z appear negated. For a unit q this is a pure rotation; otherwise the
            // result is also scaled by q's squared length.
            float w = q.w * vec.x + q.y * vec.z - q.z * vec.y ;
            float x = q.w * vec.y - q.x * vec.z + q.z * vec.x ;
            float y = q.w * vec.z + q.x * vec.y - q.y * vec.x ;
            float z = -q.x * vec.x - q.y * vec.y - q.z * vec.z ;
            out_vec.x = z * -q.x + w * q.w + x * -q.z - y * -q.y ;
            out_vec.y = z * -q.y - w * -q.z + x * q.w + y * -q.x ;
            out_vec.z = z * -q.z + w * -q.y - x * -q.x + y * q.w ;
        }

        // Quaternionを乗算する
        public static void QuaternionMul( ref UnityEngine.Quaternion q0, ref UnityEngine.Quaternion q1 )
        {
            // q0 becomes the Hamilton product q1 * q0, so the combined rotation applies q0 first
            // and then q1. x, y and z are kept in locals because the q0.w line still needs the
            // original q0.x, q0.y and q0.z.
            float x = q1.w * q0.x + q1.x * q0.w + q1.y * q0.z - q1.z * q0.y ;
            float y = q1.w * q0.y - q1.x * q0.z + q1.y * q0.w + q1.z * q0.x ;
            float z = q1.w * q0.z + q1.x * q0.y - q1.y * q0.x + q1.z * q0.w ;
            q0.w = q1.w * q0.w - q1.x * q0.x - q1.y * q0.y - q1.z * q0.z ;
            q0.x = x ;
            q0.y = y ;
            q0.z = z ;
        }

        // x軸を求める
        public static void QuaternionRight( out UnityEngine.Vector3 vec, ref UnityEngine.Quaternion q )
        {
            // QuaternionRight, QuaternionUp and QuaternionForward return columns of q's rotation
            // matrix, meaning where the local x, y or z unit axis points after rotation. The
            // vectors have unit length only when q does.
            vec.x = 1 - 2 * ( q.y * q.y + q.z * q.z ) ;
            vec.y = 2 * ( q.x * q.y + q.z * q.w ) ;
            vec.z = 2 * ( q.x * q.z - q.y * q.w ) ;
        }

        // y軸を求める
        public static void QuaternionUp( out UnityEngine.Vector3 vec, ref UnityEngine.Quaternion q )
        {
            vec.x = 2 * ( q.x * q.y - q.z * q.w ) ;
            vec.y = 1 - 2 * ( q.x * q.x + q.z * q.z ) ;
            vec.z = 2 * ( q.y * q.z + q.x * q.w ) ;
        }

        // z軸を求める
        public static void QuaternionForward( out UnityEngine.Vector3 vec, ref UnityEngine.Quaternion q )
        {
            vec.x = 2 * ( q.x * q.z + q.y * q.w ) ;
            vec.y = 2 * ( q.y * q.z - q.x * q.w ) ;
            vec.z = 1 - 2 * ( q.x * q.x + q.y * q.y ) ;
        }

        // x軸、y軸を求める
        public static void QuaternionRightUp( out UnityEngine.Vector3 right, out UnityEngine.Vector3 up, ref UnityEngine.Quaternion q )
        {
            // zz, zw and xy are shared by both vectors, so they are computed once; the results
            // match QuaternionRight and QuaternionUp.
            float zz = q.z * q.z ;
            float zw = q.z * q.w ;
            float xy = q.x * q.y ;

            right.x = 1 - 2 * ( q.y * q.y + zz ) ;
            right.y = 2 * ( xy + zw ) ;
            right.z = 2 * ( q.x * q.z - q.y * q.w ) ;

            up.x = 2 * ( xy - zw ) ;
            up.y = 1 - 2 * ( q.x * q.x + zz ) ;
            up.z = 2 * ( q.y * q.z + q.x * q.w ) ;
        }

        // 乱数列を取る
        public static uint GetLCG( uint value )
        {
            // Arithmetic wraps modulo 2^32 in an unchecked context. Because the multiplier and
            // increment are both odd, the low bit of value flips on every call. Swapping the
            // 16-bit halves moves those low bits up and returns the high bits in the low half.
            value = value * 1103515245 + 12345 ;
            return ( value >> 16 ) | ( value << 16 ) ;
        }

        // 色の線形補間をする
        public static void ColorLerp( out UnityEngine.Color out_color, ref UnityEngine.Color begin_color, ref UnityEngine.Color end_color, float ratio )
        {
            // ratio is not clamped: 0 gives begin_color, 1 gives end_color, and values outside 0
            // to 1 extrapolate. Example: r going from 0.2 to 0.6 at ratio 0.5 gives 0.4.
            out_color.r = ( end_color.r - begin_color.r ) * ratio + begin_color.r ;
            out_color.g = ( end_color.g - begin_color.g ) * ratio + begin_color.g ;
            out_color.b = ( end_color.b - begin_color.b ) * ratio + begin_color.b ;
            out_color.a = ( end_color.a - begin_color.a ) * ratio + begin_color.a ;
        }

        // 色のフェードをする
        public static void ColorFade( out UnityEngine.Color out_color, ref UnityEngine.Color begin, ref UnityEngine.Color end, float begin_ratio, float end_ratio, float ratio )
        {
            // There are three phases along ratio. Below begin_ratio the color moves from end
            // toward begin, between the two ratios it holds begin, and above end_ratio it moves
            // from begin toward end, reaching end at ratio 1. Example with begin_ratio 0.2 and
            // end_ratio 0.8: ratio 0.1 becomes 0.5, the midpoint of end and begin, and ratio 0.9
            // becomes (0.9 - 0.8) / 0.2 = 0.5.
            if( begin_ratio > ratio )
            {
                ratio /= begin_ratio ;
                ColorLerp( out out_color, ref end, ref begin, ratio ) ;
            }
            else if( end_ratio < ratio )
            {
                ratio = ( ratio - end_ratio ) / ( 1.0f - end_ratio ) ;
                ColorLerp( out out_color, ref begin, ref end, ratio ) ;
            }
            else
            {
                out_color = begin ;
            }
        }

        // 等しいかどうかを求める
        public static bool NearEqual( ref UnityEngine.Vector3 v0, ref UnityEngine.Vector3 v1, float r )
        {
            // Comparing squared distance with r squared avoids a root. The test is inclusive, and
            // a negative r acts like its absolute value.
            float dx = v0.x - v1.x ;
            float dy = v0.y - v1.y ;
            float dz = v0.z - v1.z ;
            return dx * dx + dy * dy + dz * dz <= r * r ;
        }

        // Splineを計算する
        public static void CalcSpline( out UnityEngine.Vector3 out_vec, ref UnityEngine.Vector3 begin, ref UnityEngine.Vector3 middle, ref UnityEngine.Vector3 end, float t )
        {
            // This is a quadratic Bezier, (1-t)^2 * begin + 2t(1-t) * middle + t^2 * end, so
            // middle is a control point that pulls the curve rather than a point it passes
            // through. At t = 0.5 the weights are 0.25, 0.5 and 0.25.
            float i = 1 - t ;
            float ii = i * i ;
            float it = t * 2 ;
            float tt = t * t ;
            out_vec.x = ii * begin.x + it * i * middle.x + tt * end.x ;
            out_vec.y = ii * begin.y + it * i * middle.y + tt * end.y ;
            out_vec.z = ii * begin.z + it * i * middle.z + tt * end.z ;
        }

        // Splineの経由点を求める
        public static void CalcWayOfSpline( out UnityEngine.Vector3 out_vec, ref UnityEngine.Vector3 begin, ref UnityEngine.Vector3 middle, ref UnityEngine.Vector3 end )
        {
            // The result is the control point 2*middle - (begin+end)/2, which makes CalcSpline
            // pass through middle at t = 0.5, since 0.25*begin + 0.5*control + 0.25*end then
            // equals middle. Example: begin (0,0,0), end (2,0,0) and middle (1,1,0) give (1,2,0).
            out_vec = begin ;                                       // out_vec = s ;
            out_vec = out_vec + ( end - begin ) * 0.5f ;            // out_vec = ( s + e ) * 0.5f ;
            out_vec = out_vec + ( middle - out_vec ) * 2.0f ;       // out_vec = ( m - ( s + e ) * 0.5 ) * 2.0 + ( s + e ) * 0.5 ;
        }

        // 子全部削除
        public static void DeleteChildren( UnityEngine.GameObject game_object )
        {
            // The loop counts down because DestroyImmediate removes each child from the transform
            // at once, which would shift the indexes of later children in a forward loop.
            for( int i = game_object.transform.childCount - 1 ; i >= 0 ; i -- )
            {
                DeleteObjects( game_object.transform.GetChild( i ).gameObject ) ;
            }
        }

        // 削除
        public static void DeleteObjects( UnityEngine.GameObject game_object )
        {
            // Children are destroyed before their parent, so the hierarchy is removed from the
            // leaves up through the mutual recursion with DeleteChildren.
            DeleteChildren( game_object ) ;
            UnityEngine.Object.DestroyImmediate( game_object ) ;
        }

        // フラグをセットする
        public static void SetFlags( ref int flags_var, int flags, int mask )
        {
            // Bits set in mask are taken from flags, and all other bits keep their old value; &
            // binds tighter than |. Example in binary: flags_var 1010, flags 0101 and mask 0011
            // give 1001.
            flags_var = flags_var & ~mask | flags & mask ;
        }

        // フラグをセットする
        public static void SetFlags( ref uint flags_var, uint flags, uint mask )
        {
            flags_var = flags_var & ~mask | flags & mask ;
        }

        // 作業バッファ
        static private float[]  RootVector = new float[4] ;
        /// <summary>
        /// Both buffers are static and shared by every call; they carry values only within a single
        /// CalculateFrustumPlanes call.
        /// </summary>
        static private float[]  ComVector = new float[4] ;

        // FrustumPlanesの計算
        public static void CalculateFrustumPlanes( UnityEngine.Camera camera, ref UnityEngine.Plane[ ] out_planes )
        {
            // ビュー射影行列
            UnityEngine.Matrix4x4 projectionMatrix = camera.projectionMatrix ;
            UnityEngine.Matrix4x4 worldToCameraMatrix = camera.worldToCameraMatrix ;
            // Projection times world-to-camera maps world points to clip space, so the six planes
            // come out in world coordinates.
            UnityEngine.Matrix4x4 viewPerspectiveMatrix = projectionMatrix * worldToCameraMatrix ;

                // ビュー射影行列の4番目の行の値を求める
                RootVector[ 0 ] = viewPerspectiveMatrix[ 3, 0 ] ;
                // Matrix4x4 indexes as [row, column], so this is the fourth row, which gives clip
                // w. Each plane below is that row plus or minus row 0, 1 or 2.
                RootVector[ 1 ] = viewPerspectiveMatrix[ 3, 1 ] ;
                RootVector[ 2 ] = viewPerspectiveMatrix[ 3, 2 ] ;
                RootVector[ 3 ] = viewPerspectiveMatrix[ 3, 3 ] ;

                // X成分を求める
                ComVector[ 0 ] = viewPerspectiveMatrix[ 0, 0 ] ;
                // A clip point inside the frustum has -w <= x <= w, so w + x >= 0 gives the left
                // plane and w - x >= 0 the right one, with normals pointing into the frustum.
                ComVector[ 1 ] = viewPerspectiveMatrix[ 0, 1 ] ;
                ComVector[ 2 ] = viewPerspectiveMatrix[ 0, 2 ] ;
                ComVector[ 3 ] = viewPerspectiveMatrix[ 0, 3 ] ;

                // 左側の平面
                CalcPlane( ref out_planes[ (int)FRUSTUM_PLANE.LEFT ],
                    ComVector[ 0 ] + RootVector[ 0 ],
                    ComVector[ 1 ] + RootVector[ 1 ],
                    ComVector[ 2 ] + RootVector[ 2 ],
                    ComVector[ 3 ] + RootVector[ 3 ] ) ;

                // 右側の平面
                CalcPlane( ref out_planes[ (int)FRUSTUM_PLANE.RIGHT ],
                    -ComVector[ 0 ] + RootVector[ 0 ],
                    -ComVector[ 1 ] + RootVector[ 1 ],
                    -ComVector[ 2 ] + RootVector[ 2 ],
                    -ComVector[ 3 ] + RootVector[ 3 ] ) ;

                // Y成分を求める
                ComVector[ 0 ] = viewPerspectiveMatrix[ 1, 0 ] ;
                ComVector[ 1 ] = viewPerspectiveMatrix[ 1, 1 ] ;
                ComVector[ 2 ] = viewPerspectiveMatrix[ 1, 2 ] ;
                ComVector[ 3 ] = viewPerspectiveMatrix[ 1, 3 ] ;

                // 下側の平面
                CalcPlane( ref out_planes[ (int)FRUSTUM_PLANE.BOTTOM ],
                    ComVector[ 0 ] + RootVector[ 0 ],
                    ComVector[ 1 ] + RootVector[ 1 ],
                    ComVector[ 2 ] + RootVector[ 2 ],
                    ComVector[ 3 ] + RootVector[ 3 ] ) ;

                // 上側の平面
                CalcPlane( ref out_planes[ (int)FRUSTUM_PLANE.TOP ],
                    -ComVector[ 0 ] + RootVector[ 0 ],
                    -ComVector[ 1 ] + RootVector[ 1 ],
                    -ComVector[ 2 ] + RootVector[ 2 ],
                    -ComVector[ 3 ] + RootVector[ 3 ] ) ;

                // Z成分を求める
                ComVector[ 0 ] = viewPerspectiveMatrix[ 2, 0 ] ;
                // The near plane uses w + z >= 0, which matches clip z running from -w to w, the
                // convention that camera.projectionMatrix follows.
                ComVector[ 1 ] = viewPerspectiveMatrix[ 2, 1 ] ;
                ComVector[ 2 ] = viewPerspectiveMatrix[ 2, 2 ] ;
                ComVector[ 3 ] = viewPerspectiveMatrix[ 2, 3 ] ;

                //近い側の平面
                CalcPlane( ref out_planes[ (int)FRUSTUM_PLANE.NEAR ],
                    ComVector[ 0 ] + RootVector[ 0 ],
                    ComVector[ 1 ] + RootVector[ 1 ],
                    ComVector[ 2 ] + RootVector[ 2 ],
                    ComVector[ 3 ] + RootVector[ 3 ] ) ;

                // 遠い側の平面
                CalcPlane( ref out_planes[ (int)FRUSTUM_PLANE.FAR ],
                    -ComVector[ 0 ] + RootVector[ 0 ],
                    -ComVector[ 1 ] + RootVector[ 1 ],
                    -ComVector[ 2 ] + RootVector[ 2 ],
                    -ComVector[ 3 ] + RootVector[ 3 ] ) ;
        }

        // 平面のCalc
        static private void CalcPlane( ref UnityEngine.Plane plane, float x, float y, float z, float distance )
        {
            // Dividing the normal and the distance by the same length keeps the plane equation
            // unchanged while giving the normal unit length, so Plane distance queries come out in
            // world units.
            float inv_magnitude = 1.0f / (float)System.Math.Sqrt( x * x + y * y + z * z ) ;

            // 平面の法線ベクトルを正規化する
            plane.normal = new UnityEngine.Vector3( x * inv_magnitude, y * inv_magnitude, z * inv_magnitude ) ;
            plane.distance = distance * inv_magnitude ;
        }
    }
}
