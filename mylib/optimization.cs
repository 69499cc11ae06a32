using System;
using System.Collections.Generic;
using System.Linq;

namespace mylib
{
    /// <summary>
    /// A delegate representing the evaluation of a function
    /// </summary>
    /// <param name="c">Constants</param>
    /// <param name="x">Point of evaluation</param>
    /// <returns></returns>
    public delegate float ObjectiveFunction(float[] c, float[] x);

    /// <summary>
    /// A delegate representing the evaluation of the gradient of a function
    /// </summary>
    /// <param name="c">Constants</param>
    /// <param name="x">Point of evaluation</param>
    /// <returns></returns>
    public delegate float[] GradientFunction(float[] c, float[] x);

    /// <summary>
    /// A delegate representing the evaluation of the hessian of a function
    /// </summary>
    /// <param name="c"></param>
    /// <param name="x"></param>
    /// <returns></returns>
    public delegate float[][] SecondDerivative(float[] c, float[] x);

    /// <summary>
    /// A class with optimization methods
    /// </summary>
    public class Optimization
    {
        /// <summary>
        /// A list of function values computed during the last optimization
        /// </summary>
        public static List<float> FuncValues;
        /// <summary>
        /// A list of gradients norms computed during the last optimization
        /// </summary>
        public static List<float> GradientNorms;
        /// <summary>
        /// Initializes and returns default alpha and beta constants 
        /// used for backtracking line search
        /// </summary>
        /// <param name="alpha"></param>
        /// <param name="beta"></param>
        public static void GetDefaultAlphaBeta(out float alpha, out float beta)
        {
            // alpha is the accepted fraction of the predicted decrease; beta 0.5 halves the step
            // after each failed test.
            alpha = 0.2f; 
            beta = 0.5f;
        }
        /// <summary>
        /// Performs backtracking line search, using a function and its gradient as input
        /// </summary>
        /// <param name="func">an Objective function to evaluate</param>
        /// <param name="grad">Gradient of <paramref name="func"/></param>
        /// <param name="c">Constants</param>
        /// <param name="x">Point of evaluation</param>
        /// <param name="dx">Search direction</param>
        /// <param name="alpha">alpha</param>
        /// <param name="beta">beta</param>
        /// <returns></returns>
        public static float BacktrackingLineSearch(ObjectiveFunction func, GradientFunction grad, float[] c, float[] x, float[] dx, float alpha, float beta)
        {
            // Shrinks t from 1 by beta until f(x + t*dx) <= f(x) + alpha*t*(grad f(x) . dx). dx
            // must be a descent direction (negative dot product), and the loop has no cap. With
            // the defaults, t runs 1, 0.5, 0.25, ...
            float t = 1;
            float[] v = NumericUtils.Add(x, dx);
            float fv = func(c, v);
            float fx = func(c, x);

            float[] df = grad(c, x);
            float dfdx = NumericUtils.DotProduct(df, dx);
            float dfdxscale = alpha * dfdx;
            float fxpdfdxscale = fx + dfdxscale;

            while (fv > fxpdfdxscale)
            {
                t = beta * t;
                v = NumericUtils.Add(x, NumericUtils.Mul(dx, t));
                fv = func(c, v);
                // Only t changes between tests; the slope term is computed once.
                fxpdfdxscale = fx + t * dfdxscale;
            }
            return t;
        }

        /// <summary>
        /// Performs backtracking line search, using a function as input
        /// </summary>
        /// <param name="func"></param>
        /// <param name="c"></param>
        /// <param name="x"></param>
        /// <param name="dx"></param>
        /// <param name="alpha"></param>
        /// <param name="beta"></param>
        /// <returns></returns>
        public static float BacktrackingLineSearch(ObjectiveFunction func, float[] c, float[] x, float[] dx, float alpha, float beta)
        {
            float t = 1;
            // Working copy that is scaled in place by beta on each pass. It always equals dx*t,
            // and the caller's dx is left unchanged.
            float[] newdx = (float[])dx.Clone();
            float[] v = NumericUtils.Add(x, newdx);
            float fv = func(c, v);
            float fx = func(c, x);

            // Numerical gradient, since no gradient function is passed.
            float[] df = Differentiation.Gradient(func, c, x);
            float dfdx = NumericUtils.DotProduct(df, newdx);
            float dfdxscale = alpha * dfdx;
            float fxpdfdxscale = fx + dfdxscale;

            while (fv > fxpdfdxscale)
            {
                t = beta * t;
                NumericUtils.Mul(ref newdx, beta);
                v = NumericUtils.Add(x, newdx);
                fv = func(c, v);
                fxpdfdxscale = fx + t * dfdxscale;
        }
            return t;
        }

        /// <summary>
        /// Performs GradientDescent optimization method (backtracking line search)
        /// </summary>
        /// <param name="func"></param>
        /// <param name="grad">Gradient of <paramref name="func"/></param>
        /// <param name="c">Constants</param>
        /// <param name="x">Initial point</param>
        /// <param name="eta">Minimum change for float which stops this method (recommended value 1e-5)</param>
        /// <param name="optX">Result</param>
        public static void GradientDescent(ObjectiveFunction func, GradientFunction grad, float[] c, float[] x, float eta, out float[] optX)
        {
            // Steps along -gradient with a backtracking step length and stops only when the
            // gradient norm drops below eta. The static lists are replaced here, so they hold only
            // the latest run, one entry per iteration.
            FuncValues = new List<float>();
            GradientNorms = new List<float>();
            optX = (float[])x.Clone();

            float alpha, beta;
            Optimization.GetDefaultAlphaBeta(out alpha, out beta);

            while (true)
            {
                float[] fx = grad(c, optX);
                var dx = NumericUtils.Negate(fx);
                var normdx = NumericUtils.L2norm(dx);
                Optimization.GradientNorms.Add(normdx);
                Optimization.FuncValues.Add(func(c, optX));

                if (normdx < eta)
                    return;

                float t = Optimization.BacktrackingLineSearch(func, grad, c, optX, dx, alpha, beta);
                NumericUtils.Mul(ref dx, t);
                optX = NumericUtils.Add(optX, dx);
            }
        }

        /// <summary>
        /// Performs GradientDescent optimization method (backtracking line search)
        /// </summary>
        /// <param name="func">function</param>
        /// <param name="c">Constants</param>
        /// <param name="x">Initial point</param>
        /// <param name="eta">minimum change for float which stop steps (recommended value 1e-5)</param>
        /// <param name="optX">result</param>
        public static void GradientDescent(ObjectiveFunction func, float[] c, float[] x, float eta, out float[] optX)
        {
            FuncValues = new List<float>();
            GradientNorms = new List<float>();
            optX = (float[])x.Clone();

            float alpha, beta;
            Optimization.GetDefaultAlphaBeta(out alpha, out beta);
            // Step-length stop threshold; e.g. 4 variables and eta 1e-5 give 2 * 1e-6 * 1e-5 =
            // 2e-11.
            double etagrad = Math.Sqrt(x.Length) * 1e-6 * eta;

            //estimate iteration count - M - from the ratio of the largest and smallest nonzero squared gradient component
            float funcEta = func(c, x);
            var grad = Differentiation.Gradient(func, c, optX);
            NumericUtils.Sqr(ref grad);
            float minGrad = Statistics.MinNonZero(grad);
            // A zero result is replaced by eta so the ratio below never divides by zero.
            if (minGrad == 0)
                minGrad = eta;
            float maxGrad = Statistics.Max(grad);
            // Iteration cap: ln(f(x0)/eta) times the ratio of the largest to the smallest nonzero
            // squared gradient component, doubled. E.g. f(x0) 1, eta 1e-5 and ratio 4 give 11.51 *
            // 4 * 2, about 92. This assumes f(x0) > eta > 0.
            double M = Math.Log(funcEta / eta) * maxGrad / minGrad;
            M *= 2.0;

            int iter = 0;
            int equalCounter = 0;
            while (true)
            {
                float[] fx = Differentiation.Gradient(func, c, optX);
                var dx = NumericUtils.Negate(fx);
                var normdx = NumericUtils.L2norm(dx);
                Optimization.GradientNorms.Add(normdx);
                Optimization.FuncValues.Add(func(c, optX));
                if (iter > 100)
                {
                    // One value is added per iteration, so FuncValues[iter] is the current value
                    // and FuncValues[iter-1] the previous one.
                    float dff = Math.Abs(Optimization.FuncValues[iter] - Optimization.FuncValues[iter - 1]);
                    // Unchanged values count up and changed ones count down. The run stops once
                    // the count exceeds the number of variables.
                    if (dff == 0)
                        equalCounter++;
                    else
                        equalCounter--;
                }

                if (normdx < eta)
                    return;

                float t = Optimization.BacktrackingLineSearch(func, c, optX, dx, alpha, beta);
                NumericUtils.Mul(ref dx, t);
                optX = NumericUtils.Add(optX, dx);

                iter++;

                float norm = NumericUtils.L2norm(dx);

                if (norm < etagrad ||  iter > M || equalCounter > x.Length)
                    break;
            }
        }

        /// <summary>
        /// Performs SteepestDescent method, by given normalized search direction
        /// </summary>
        /// <param name="func"></param>
        /// <param name="grad"></param>
        /// <param name="c"></param>
        /// <param name="x"></param>
        /// <param name="eta">minimum change for float which stop steps (recommended value 1e-5)</param>
        /// <param name="norm">optx_opt is (-pow(abs(df), p-1)*sign(df)) / abs(pow(norm, 1/p)), if norm = 0 optx_opt is (-sign(df)), if norm = 2 use normP = NULL</param>
        /// <param name="normP">Normalized search direction inverse square matrix, if NULL NU = df</param>
        /// <param name="optX">Result</param>
        public static void SteepestDescent(ObjectiveFunction func, GradientFunction grad, float[] c, float[] x, float eta, float norm, float[][] normP, out float[] optX)
        {
            // For norm 0 or 2 without a matrix, plain gradient descent is used. That path also
            // resets the statistics lists, which this method otherwise leaves untouched.
            if (norm == 0 || norm == 2)
            {
                if (normP == null)
                {
                    GradientDescent(func, grad, c, x, eta, out optX);
                    return;
                }
            }
            optX = (float[])x.Clone();

            float alpha, beta;
            Optimization.GetDefaultAlphaBeta(out alpha, out beta);

            while (true)
            {
                float[] fx = grad(c, optX);
                float normfx = NumericUtils.DualNorm(fx, norm);
                if (normfx < eta)
                    return;

                // With a matrix the direction is -(normP)^-1 * gradient; without one it is
                // -gradient.
                var dx = normP != null ? Optimization.ComputeSteepestDescentDirection(fx, normP) : NumericUtils.Negate(fx);
                
                float t = Optimization.BacktrackingLineSearch(func, grad, c, optX, dx, alpha, beta);
                NumericUtils.Mul(ref dx, t);
                optX = NumericUtils.Add(optX, dx);
            }
        }

        /// <summary>
        /// Performs Newton method
        /// </summary>
        /// <param name="func"></param>
        /// <param name="grad">Gradient</param>
        /// <param name="hessian">Hessian matrix</param>
        /// <param name="c">Constants</param>
        /// <param name="x">Initial point</param>
        /// <param name="eta">minimum change for float which stop steps (recommended value 1e-5)</param>
        /// <param name="optX">Result</param>
        public static void NewtonMethod(ObjectiveFunction func, GradientFunction grad, SecondDerivative hessian, float[] c, float[] x, float eta, out float[] optX)
        {
            // Newton's method with analytic gradient and Hessian. There is no iteration cap.
            GradientNorms = new List<float>();
            FuncValues = new List<float>();
            float alpha, beta;
            Optimization.GetDefaultAlphaBeta(out alpha, out beta);
            optX = (float[])x.Clone();

            while (true)
            {
                float[] gradient = grad(c, optX);
                float[][] hess = hessian(c, optX);

                var invHess = Matrix.Inverse(hess);
                float[] dx = NumericUtils.Mul(invHess, gradient);
                // Squared Newton decrement g^T H^-1 g, taken before dx is negated. The run stops
                // when half of it is at most eta.
                float lambdasq = NumericUtils.DotProduct(gradient, dx);
                dx = NumericUtils.Negate(dx);
                Optimization.GradientNorms.Add(NumericUtils.L2norm(gradient));
                Optimization.FuncValues.Add(func(c, optX));

                if (lambdasq / 2 <= eta)
                    return;

                float t = Optimization.BacktrackingLineSearch(func, grad, c, optX, dx, alpha, beta);
                NumericUtils.Mul(ref dx, t);
                optX = NumericUtils.Add(optX, dx);
            }
        }

        /// <summary>
        /// Performs Newton method with estimated step-count
        /// </summary>
        /// <param name="func"></param>
        /// <param name="c"></param>
        /// <param name="x"></param>
        /// <param name="eta">minimum change for float which stop steps (recommended vlaue 1e-5)</param>
        /// <param name="optX">Result point</param>
        public static void NewtonMethod(ObjectiveFunction func, float[] c, float[] x, float eta, out float[] optX)
        {
            GradientNorms = new List<float>();
            FuncValues = new List<float>();
            optX = (float[])x.Clone();
            float alpha, beta;
            Optimization.GetDefaultAlphaBeta(out alpha, out beta);

            float funcEta = func(c, x);
            var grad = Differentiation.Gradient(func, c, optX);
            NumericUtils.Sqr(ref grad);
            float minGrad = Statistics.MinNonZero(grad);
            if (minGrad == 0)
                minGrad = eta;
            float maxGrad = Statistics.Max(grad);

            // Iteration cap; e.g. f(x0) 1e-3 and eta 1e-5 give 100 + 6 = 106. The do-while always
            // runs at least one step.
            double M = funcEta / eta + 6;

            int iter = 0;
            int equalCounter = 0;
            do
            {
                float[] gradient;
                float[][] hess = Differentiation.Hessian(func, c, optX, out gradient);

                float det;
                var invHess = Matrix.Inverse(hess, out det);
                float[] dx;
                // If there is no inverse or the determinant is at most 0.01, a gradient step is
                // used instead, and lambdasq becomes the squared gradient norm.
                if (invHess != null && det > 0.01)
                    dx = NumericUtils.Mul(invHess, gradient);
                else
                    dx = (float[])gradient.Clone();
                float lambdasq = NumericUtils.DotProduct(gradient, dx);
                dx = NumericUtils.Negate(dx);
                Optimization.GradientNorms.Add(NumericUtils.L2norm(gradient));
                FuncValues.Add(func(c, optX));

                float dff;
                if (iter > 100)
                {
                    dff = Math.Abs(Optimization.FuncValues[iter] - Optimization.FuncValues[iter - 1]);
                    // Here any change resets the count, so returning needs more than 20 * n
                    // consecutive unchanged values.
                    if (dff == 0)
                        equalCounter++;
                    else
                        equalCounter = 0;
                }
                // Abs is needed because g^T H^-1 g can be negative when the Hessian is indefinite.
                if (Math.Abs(lambdasq) / 2 <= eta)
                    break;
                if (equalCounter > 20 * x.Length)
                    return;

                float t = Optimization.BacktrackingLineSearch(func, c, optX, dx, alpha, beta);

                if (t != 1)
                    NumericUtils.Mul(ref dx, t);

                optX = NumericUtils.Add(optX, dx);

                iter++;
            } while (iter <= M);
        }
        /// <summary>
        /// Bfgs 
        /// </summary>
        /// <param name="func"></param>
        /// <param name="c"></param>
        /// <param name="x"></param>
        /// <param name="eta"></param>
        /// <param name="optX"></param>
        public static void Bfgs(ObjectiveFunction func, float[] c, float[] x, float eta, out float[] optX)
        {
            // BFGS with numerical gradients. Bh approximates the Hessian itself, not its inverse,
            // and starts as the identity. There is no iteration cap.
            FuncValues = new List<float>();
            GradientNorms = new List<float>();

            //z polynomialniho modelu podle funkce, upresni v kazdem kroku, pokud kvazinewtonova funkce bude
            //rozdilna, tak Hessian je jednotkovou matici a dx je rovna - df...klasicky gradient descent
            float alpha, beta;
            Optimization.GetDefaultAlphaBeta(out alpha, out beta);
            optX = (float[])x.Clone();

            int dim = optX.Length;
            float[][] Bh = Matrix.Eye(dim);
            float[] df = Differentiation.Gradient(func, c, optX);

            float[] dx = NumericUtils.Negate(df);
            int iterC = 0;
            int equalCounter = 0;
            while (true)
            {
                float funcVal = func(c, optX);
                float normdf = NumericUtils.L2norm(df);
                FuncValues.Add(funcVal);
                GradientNorms.Add(normdf);
                if (iterC > 100)
                {
                    float dff = Math.Abs(FuncValues[iterC] - FuncValues[iterC - 1]);
                    if (dff == 0)
                        equalCounter++;
                    else
                        equalCounter--;
                }

                // Incremented after the value was read, so FuncValues[iterC] above is always the
                // value just added.
                iterC++;
                if (normdf < eta)
                    break;

                if (equalCounter > dim)
                    return;

                var t = BacktrackingLineSearch(func, c, optX, dx, alpha, beta);
                float[] sk = NumericUtils.Mul(dx, t);
                float[] newx = NumericUtils.Add(optX, sk);

                // Gradient at the new point and its change yk
                float[] newdf = Differentiation.Gradient(func, c, newx);
                float[] yk = NumericUtils.Sub(newdf, df);

                float normsk = NumericUtils.L2norm(sk);
                float normyk = NumericUtils.L2norm(yk);
                // If the gradient changes by more than 100 times the step length, Bh is reset and
                // the step is redone along -gradient.
                if (normyk / normsk > 100)
                {
                    Bh = Matrix.Eye(dim);
                    dx = NumericUtils.Negate(df);
                    t = BacktrackingLineSearch(func, c, optX, dx, alpha, beta);
                    sk = NumericUtils.Mul(dx, t);
                    newx = NumericUtils.Add(optX, sk);
                    newdf = Differentiation.Gradient(func, c, newx);
                    yk = NumericUtils.Sub(newdf, df);
                }
                var tMv = Matrix.Mul(Bh, sk);
                float[][] gg = NumericUtils.OuterProduct(tMv, tMv);
                float sk_Bh_sk = NumericUtils.DotProduct(sk, tMv);
                float[][] yy = NumericUtils.OuterProduct(yk, yk);
                float yk_sk = NumericUtils.DotProduct(yk, sk);
                // Update Bh + y y^T/(y.s) - (Bh s)(Bh s)^T/(s^T Bh s). Writing Bh s s^T Bh as (Bh
                // s)(Bh s)^T relies on Bh staying symmetric, which every term preserves.
                Matrix.Mul(ref yy, 1 / yk_sk);
                Matrix.Mul(ref gg, 1 / sk_Bh_sk);
                float[][] BhyymatrPen = Matrix.Add(Bh, yy);
                optX = (float[])newx.Clone();
                float[] dfmdfpen = NumericUtils.Negate(newdf);
                Bh = Matrix.Sub(BhyymatrPen, gg);
                float detBh;
                //vyresit soustavu aktualni kvazinewtonovsky patch pro dalsi iteraci se vrati vektor
                Matrix.Solve(Bh, dfmdfpen, out dx, out detBh);

                // A nearly singular Bh falls back to -gradient and restarts from the identity.
                if (Math.Abs(detBh) < 0.1)
                {
                    dx = dfmdfpen;
                    Bh = Matrix.Eye(dim);
                }
                // The gradient at the accepted point becomes df for the next iteration.
                df = (float[])newdf.Clone();
                
            } //konec while true cyklu
        }
        /// <summary>
        /// Compute new search direction given the gradient and the inverse square norm matrix
        /// </summary>
        /// <param name="df">Gradient</param>
        /// <param name="norm">inverse square norm matrix</param>
        /// <returns></returns>
        public static float[] ComputeSteepestDescentDirection(float[] df, float[][] norm)//L2
        {
            // The matrix passed in is inverted here, so the direction is -(norm)^-1 * df.
            var tmp = Matrix.Inverse(norm);
            var nsd = Matrix.Mul(tmp, df);
            nsd = NumericUtils.Negate(nsd);
            return nsd;
        }
    }

    public class ConstrainedOptimization
    {
        /// <summary>
        /// Newton iteration with analytic gradient and Hessian. It stops when dx^T H dx / 2 &lt;=
        /// eta with dx = H^-1 g, which equals g^T H^-1 g / 2. There is no iteration cap, and the
        /// statistics lists are not updated.
        /// </summary>
        public static void NewtonsMethod(ObjectiveFunction func, GradientFunction grad, SecondDerivative hessian, float[] c, float[][] a, float[] b, float[] x, float eta, out float[] optX)
        {
            float alpha, beta;
            Optimization.GetDefaultAlphaBeta(out alpha, out beta);

            optX = (float[])x.Clone();

            while (true)
            {
                float[] gradient = grad(c, optX);
                float[][] hess = hessian(c, optX);
                float[][] invHess = Matrix.Inverse(hess);
                float[] dx = NumericUtils.Mul(invHess, gradient);
                float[] prodgrad = NumericUtils.Mul(hess, dx);
                float lambdasq = NumericUtils.DotProduct(dx, prodgrad);
                if (lambdasq / 2 <= eta)
                    return;

                dx = NumericUtils.Negate(dx);
                float t = Optimization.BacktrackingLineSearch(func, grad, c, optX, dx, alpha, beta);
                NumericUtils.Mul(ref dx, t);
                optX = NumericUtils.Add(optX, dx);
            }
        }
    }
}
