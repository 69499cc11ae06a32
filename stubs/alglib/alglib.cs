// Stand-in for ALGLIB (no registry serves it): the members this tree calls, doing the work through MathNet.Numerics.
using System;
using System.Linq;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using Complex = System.Numerics.Complex;

public class alglib
{
    public struct complex
    {
        public double x;
        public double y;

        public complex(double _x)
        {
            x = _x;
            y = 0;
        }

        public complex(double _x, double _y)
        {
            x = _x;
            y = _y;
        }

        public static implicit operator complex(double _x)
        {
            return new complex(_x);
        }

        public static complex operator +(complex lhs, complex rhs)
        {
            return new complex(lhs.x + rhs.x, lhs.y + rhs.y);
        }

        public static complex operator *(complex lhs, complex rhs)
        {
            return new complex(lhs.x * rhs.x - lhs.y * rhs.y, lhs.x * rhs.y + lhs.y * rhs.x);
        }

        public static complex operator /(complex lhs, complex rhs)
        {
            Complex q = new Complex(lhs.x, lhs.y) / new Complex(rhs.x, rhs.y);
            return new complex(q.Real, q.Imaginary);
        }
    }

    public static class fft
    {
        public static void fftr1d(double[] a, int n, ref complex[] f)
        {
            Complex[] buf = new Complex[n];
            for (int i = 0; i < n; i++)
                buf[i] = a[i];
            Fourier.Forward(buf, FourierOptions.Matlab);
            f = FromBuffer(buf);
        }

        public static void fftc1d(ref complex[] a, int n)
        {
            Complex[] buf = ToBuffer(a, n);
            Fourier.Forward(buf, FourierOptions.Matlab);
            a = FromBuffer(buf);
        }

        public static void fftc1dinv(ref complex[] a, int n)
        {
            Complex[] buf = ToBuffer(a, n);
            Fourier.Inverse(buf, FourierOptions.Matlab);
            a = FromBuffer(buf);
        }

        public static void fftr1dinv(complex[] f, int n, ref double[] a)
        {
            Complex[] buf = new Complex[n];
            for (int k = 0; k <= n / 2; k++)
            {
                buf[k] = new Complex(f[k].x, k == 0 || 2 * k == n ? 0 : f[k].y);
                if (k > 0)
                    buf[n - k] = Complex.Conjugate(buf[k]);
            }
            Fourier.Inverse(buf, FourierOptions.Matlab);
            a = buf.Select(v => v.Real).ToArray();
        }

        private static Complex[] ToBuffer(complex[] a, int n)
        {
            Complex[] buf = new Complex[n];
            for (int i = 0; i < n; i++)
                buf[i] = new Complex(a[i].x, a[i].y);
            return buf;
        }

        private static complex[] FromBuffer(Complex[] buf)
        {
            return buf.Select(v => new complex(v.Real, v.Imaginary)).ToArray();
        }
    }

    public static class evd
    {
        public static bool smatrixevd(double[,] a, int n, int zneeded, bool isupper, ref double[] d, ref double[,] z)
        {
            double[,] sym = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = i; j < n; j++)
                {
                    sym[i, j] = isupper ? a[i, j] : a[j, i];
                    sym[j, i] = sym[i, j];
                }
            }
            var decomposition = Matrix<double>.Build.DenseOfArray(sym).Evd(Symmetricity.Symmetric);
            d = decomposition.EigenValues.Select(v => v.Real).ToArray();
            z = zneeded != 0 ? decomposition.EigenVectors.ToArray() : new double[0, 0];
            // This always returns true, whereas ALGLIB returns false when the eigenvalue iteration
            // does not converge.
            return true;
        }

        public static bool rmatrixevd(double[,] a, int n, int vneeded, out double[] wr, out double[] wi, out double[,] vl, out double[,] vr)
        {
            var decomposition = Matrix<double>.Build.DenseOfArray(a).Evd(Symmetricity.Asymmetric);
            wr = decomposition.EigenValues.Select(v => v.Real).ToArray();
            wi = decomposition.EigenValues.Select(v => v.Imaginary).ToArray();
            // Left eigenvectors are never computed: vl stays empty and any nonzero vneeded yields
            // the right ones. ALGLIB returns left vectors for vneeded 2 and both sets for 3.
            vl = new double[0, 0];
            vr = vneeded != 0 ? decomposition.EigenVectors.ToArray() : new double[0, 0];
            return true;
        }
    }

    public delegate void ndimensional_pfunc(double[] c, double[] x, ref double func, object obj);

    public delegate void ndimensional_rep(double[] arg, double func, object obj);

    public class lsfitstate
    {
        internal double[][] x;
        internal double[] y;
        internal double[] w;
        internal double[] c;
        internal double diffstep;
        internal double epsf;
        internal double epsx;
        internal int maxits;
        internal double[] bndl;
        internal double[] bndu;
        internal double[] s;
        internal int info;
    }

    /// <summary>
    /// This is empty here. ALGLIB's report carries fit statistics such as rmserror, avgerror,
    /// maxerror and the iteration count, which callers cannot read from this one.
    /// </summary>
    public class lsfitreport
    {
    }

    public static void lsfitcreatef(double[,] x, double[] y, double[] c, double diffstep, out lsfitstate state)
    {
        lsfitcreatewf(x, y, null, c, diffstep, out state);
    }

    public static void lsfitcreatewf(double[,] x, double[] y, double[] w, double[] c, double diffstep, out lsfitstate state)
    {
        int m = y.Length;
        state = new lsfitstate();
        state.x = new double[m][];
        for (int i = 0; i < m; i++)
        {
            state.x[i] = new double[x.GetLength(1)];
            for (int j = 0; j < state.x[i].Length; j++)
                state.x[i][j] = x[i, j];
        }
        state.y = (double[])y.Clone();
        state.w = w == null ? null : (double[])w.Clone();
        state.c = (double[])c.Clone();
        state.diffstep = diffstep;
    }

    public static void lsfitsetcond(lsfitstate state, double epsf, double epsx, int maxits)
    {
        state.epsf = epsf;
        state.epsx = epsx;
        state.maxits = maxits;
    }

    public static void lsfitsetbc(lsfitstate state, double[] bndl, double[] bndu)
    {
        state.bndl = (double[])bndl.Clone();
        state.bndu = (double[])bndu.Clone();
    }

    public static void lsfitsetscale(lsfitstate state, double[] s)
    {
        state.s = (double[])s.Clone();
    }

    public static void lsfitfit(lsfitstate state, ndimensional_pfunc func, ndimensional_rep rep, object obj)
    {
        // rep is never called here, whereas ALGLIB calls it after each iteration once reporting is
        // switched on.
        int m = state.y.Length, k = state.c.Length;
        Func<double[], double[]> values = c =>
        {
            double[] f = new double[m];
            for (int i = 0; i < m; i++)
                func(c, state.x[i], ref f[i], obj);
            return f;
        };
        Func<Vector<double>, Vector<double>, Vector<double>> model = (p, t) => Vector<double>.Build.DenseOfArray(values(p.ToArray()));
        Func<Vector<double>, Vector<double>, Matrix<double>> jacobian = (p, t) =>
        {
            Matrix<double> jac = Matrix<double>.Build.Dense(m, k);
            for (int j = 0; j < k; j++)
            {
                double h = state.diffstep * (state.s == null ? 1 : state.s[j]);
                double[] cl = p.ToArray(), cr = p.ToArray();
                cl[j] -= h;
                cr[j] += h;
                double[] fl = values(cl), fr = values(cr);
                for (int i = 0; i < m; i++)
                    jac[i, j] = (fr[i] - fl[i]) / (2 * h);
            }
            return jac;
        };

        Vector<double> weights = state.w == null ? null : Vector<double>.Build.DenseOfArray(state.w.Select(v => v * v).ToArray());
        IObjectiveModel objective = ObjectiveFunction.NonlinearModel(model, jacobian,
            Vector<double>.Build.Dense(m, i => i), Vector<double>.Build.DenseOfArray(state.y), weights);

        double[] start = (double[])state.c.Clone();
        if (state.bndl != null)
        {
            for (int j = 0; j < k; j++)
            {
                double margin = 0.01 * (state.bndu[j] - state.bndl[j]);
                start[j] = Math.Max(state.bndl[j] + margin, Math.Min(state.bndu[j] - margin, start[j]));
            }
        }

        Func<double[], double> rss = c => values(c).Select((f, i) => (f - state.y[i]) * (state.w == null ? 1 : state.w[i])).Sum(r => r * r);
        double fstart = rss(start);
        // A maxits of zero caps the run at 200·(k+1) iterations, while ALGLIB treats zero as no
        // limit. When that budget runs out, info stays 5.
        int left = state.maxits > 0 ? state.maxits : 200 * (k + 1);
        state.info = 5;
        while (left > 0)
        {
            double norm2 = start.Select((v, j) => state.bndl != null ? Math.Asin(2 * (v - state.bndl[j]) / (state.bndu[j] - state.bndl[j]) - 1)
                : v / (state.s == null ? 1 : state.s[j])).Sum(v => v * v);
            var minimizer = new LevenbergMarquardtMinimizer(1e-3, 1e-15, Math.Max(state.epsx / (1 + norm2), 1e-15), 0, left);
            NonlinearMinimizationResult result = minimizer.FindMinimum(objective, Vector<double>.Build.DenseOfArray(start),
                state.bndl == null ? null : Vector<double>.Build.DenseOfArray(state.bndl),
                state.bndu == null ? null : Vector<double>.Build.DenseOfArray(state.bndu),
                state.s == null ? null : Vector<double>.Build.DenseOfArray(state.s));
            double[] next = result.MinimizingPoint.ToArray();
            double fnext = rss(next);
            left -= result.Iterations;
            if (!(fnext < fstart))
            {
                state.info = 2;
                break;
            }
            double step = Math.Sqrt(next.Select((v, j) => (v - start[j]) / (state.s == null ? 1 : state.s[j])).Sum(v => v * v));
            bool fconverged = Math.Abs(fnext - fstart) <= state.epsf * Math.Max(fnext, 1);
            start = next;
            fstart = fnext;
            if (step <= state.epsx || fconverged)
            {
                state.info = step <= state.epsx ? 2 : 1;
                break;
            }
        }
        state.c = start;
    }

    public static void lsfitresults(lsfitstate state, out int info, out double[] c, out lsfitreport rep)
    {
        info = state.info;
        c = (double[])state.c.Clone();
        rep = new lsfitreport();
    }
}
