/*
 * Runs data comparison tests, each on its own thread. Each test queries its source and destination
 * at the same time, reads every row as strings and compares them cell by cell. It then records the
 * status, row counts and elapsed time on the test and passes the test to the callback. If the test
 * ends Correcto, its dependents run the same way in parallel. OnProgress reports each step and can
 * be raised from several threads at once.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace ABA_ParallelDependentTest
{
    public class TestRunner
    {
        public event MyEventHandler OnProgress;

        /// <summary>
        /// The list passed by ref is replaced by the deserialized suite. The call blocks until
        /// every top-level test and all of its dependents have finished.
        /// </summary>
        public void InitTests(String path, ref List<ABA_Test> tests, WaitCallback callback, String defaultNamespace)
        {
            using (var fichero = File.OpenRead(path))
                tests = (List<ABA_Test>)new XmlSerializer(typeof(List<ABA_Test>), defaultNamespace).Deserialize(fichero);
            Parallel.ForEach(tests, test => InitTests(test, callback));
        }

        /// <summary>
        /// The status is set before the callback runs, and the callback runs before any dependent
        /// starts. A caller therefore always sees a parent before its children. An exception thrown
        /// by the callback is not caught here.
        /// </summary>
        public void InitTests(ABA_Test test, WaitCallback callback)
        {
            DateTime inicio = DateTime.Now;
            progreso(test, "comenzando");
            try
            {
                var origen = Task.Run(() => consulta(test.Source, test.SourceScript, test.SourceVariables, test.CommandTimeOut));
                var destino = Task.Run(() => consulta(test.Destination, test.DestinationScript, test.DestinationVariables, test.CommandTimeOut));
                // Result waits for each query task, so the two queries overlap and the slower one
                // sets the total time.
                test.SourceRows = origen.Result.Count;
                test.DestinationRows = destino.Result.Count;
                progreso(test, string.Format("{0} filas en origen, {1} filas en destino", test.SourceRows, test.DestinationRows));
                test.CurrentErrorStatus = compara(test, origen.Result, destino.Result) > test.MaxDifferences ? ErrorStatusTypes.Diferencias : ErrorStatusTypes.Correcto;
            }
            catch (Exception e)
            {
                test.CurrentErrorStatus = ErrorStatusTypes.Error;
                // GetBaseException unwraps the AggregateException thrown by Task.Result, so the
                // message comes from the provider, or from a bad ToleranceMatrix entry.
                progreso(test, "error: " + e.GetBaseException().Message);
            }
            test.ExpendedTimeseconds = (DateTime.Now - inicio).TotalSeconds;
            progreso(test, string.Format("{0} en {1} sg", test.CurrentErrorStatus, test.ExpendedTimeseconds));
            callback(test);
            // Any status other than Correcto leaves the dependents unrun, so they keep their
            // default Pendiente status.
            if (test.CurrentErrorStatus == ErrorStatusTypes.Correcto && test.OnSuccess == OnSuccessExecutionAction.Contunue_to_Next_Test)
                Parallel.ForEach(test.DependentTests, dependiente => InitTests(dependiente, callback));
            else if (test.OnError == OnErrorExecutionAction.Stop_Suite_dispose)
                progreso(test, "suite detenida");
        }

        /// <summary>
        /// Placeholders are replaced as plain text, one variable at a time in list order, before
        /// the script reaches the database. Each cell is converted with the invariant culture, so a
        /// decimal value is read back as "10.5" whatever the thread culture.
        /// </summary>
        private static List<string[]> consulta(String conexion, String script, List<ABA_Test_Variables> variables, int timeout)
        {
            foreach (var v in variables)
                script = script.Replace("$" + v.Name + "$", v.Value);
            using (var con = new OleDbConnection(conexion))
            {
                con.Open();
                var cmd = con.CreateCommand();
                cmd.CommandText = script;
                cmd.CommandTimeout = timeout;
                var filas = new List<string[]>();
                using (var lector = cmd.ExecuteReader())
                    while (lector.Read())
                        filas.Add(Enumerable.Range(0, lector.FieldCount).Select(i => Convert.ToString(lector.GetValue(i), CultureInfo.InvariantCulture)).ToArray());
                return filas;
            }
        }

        // Devuelve el número de diferencias; deja de comparar al pasar de MaxDifferences
        private int compara(ABA_Test test, List<string[]> origen, List<string[]> destino)
        {
            // A missing or empty matrix gives no tolerances, and a column without an entry uses 0.
            // An entry that is not a number throws FormatException, and the test ends as Error.
            var tolerancias = (test.ToleranceMatrix ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(t => decimal.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            int diferencias = 0;
            // The limit is checked only at the start of each row, so a row with several bad cells
            // is counted in full. For example, with a limit of 0, one row with three differing
            // cells returns 3.
            for (int fila = 0; fila < Math.Max(origen.Count, destino.Count) && diferencias <= test.MaxDifferences; fila++)
            {
                // A row that exists on only one side counts as a single difference, however many
                // columns it has.
                if (fila >= origen.Count || fila >= destino.Count)
                {
                    diferencias++;
                    progreso(test, string.Format("fila {0} sólo en {1}", fila + 1, fila < origen.Count ? "origen" : "destino"));
                    continue;
                }
                // When rows differ in length, the shorter one reads null for its missing cells,
                // and null never matches a value.
                for (int col = 0; col < Math.Max(origen[fila].Length, destino[fila].Length); col++)
                {
                    string a = origen[fila].ElementAtOrDefault(col), b = destino[fila].ElementAtOrDefault(col);
                    // Cells are compared as numbers when both parse, and as exact strings
                    // otherwise. With a tolerance of 0.01, 10.5 against 10.51 gives 0.01, which is
                    // not greater, so the cells match. 10.5 against 10.52 gives 0.02, which counts
                    // as a difference.
                    if (numero(a, out var x) && numero(b, out var y) ? Math.Abs(x - y) > tolerancias.ElementAtOrDefault(col) : a != b)
                    {
                        diferencias++;
                        progreso(test, string.Format("diferencia en fila {0} columna {1}: {2} en origen, {3} en destino", fila + 1, col + 1, a, b));
                    }
                }
            }
            return diferencias;

            bool numero(string s, out decimal d) => decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        private void progreso(ABA_Test test, String mensaje)
        {
            // The test's name is used as the sender, so listeners can tell the messages of
            // parallel tests apart.
            OnProgress?.Invoke(this, new MyEventArgs { m = new Mensaje { sender = test.TestName, message = mensaje } });
        }
    }
}
