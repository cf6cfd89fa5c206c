/*
 * Models one data comparison test and the progress messages it produces. Each test has a source
 * and a destination, each with a connection string, a script and placeholder variables, plus
 * numeric tolerances, a limit on differences and dependent tests to run after it succeeds.
 * TestRunner fills in the result fields. All members are public fields so XmlSerializer can read
 * and write whole suites.
 */
using System;
using System.Collections.Generic;

namespace ABA_ParallelDependentTest
{
    public enum ImplementationStatusTypes { Empezada }
    public enum OnSuccessExecutionAction { Contunue_to_Next_Test }
    public enum OnErrorExecutionAction { Stop_Suite_dispose }
    /// <summary>
    /// Pendiente is the first member, so it is the status of any test that never ran, such as a
    /// dependent that was skipped.
    /// </summary>
    public enum ErrorStatusTypes { Pendiente, Correcto, Diferencias, Error }

    public class ABA_Test_Variables
    {
        public string Name;
        public string Value;
    }

    public class Mensaje
    {
        public string sender;
        public string message;
    }

    public class MyEventArgs : EventArgs
    {
        public Mensaje m;
    }

    public delegate void MyEventHandler(object sender, MyEventArgs e);

    public class ABA_Test
    {
        public string TestName, Source, Destination, SourceScript, DestinationScript;
        /// <summary>
        /// A test becomes Diferencias only when its difference count is greater than
        /// MaxDifferences, so 0 means the results must match exactly.
        /// </summary>
        public int CommandTimeOut, MaxDifferences;
        // Tolerancias numéricas por posición de columna, separadas por comas: "0,0.01"
        public string ToleranceMatrix;
        public ImplementationStatusTypes ImplementationStates;
        public OnSuccessExecutionAction OnSuccess;
        public OnErrorExecutionAction OnError;
        /// <summary>
        /// Name is given without dollar signs, and each "$Name$" in the script is replaced with
        /// Value.
        /// </summary>
        public List<ABA_Test_Variables> SourceVariables = new List<ABA_Test_Variables>();
        public List<ABA_Test_Variables> DestinationVariables = new List<ABA_Test_Variables>();
        public List<ABA_Test> DependentTests = new List<ABA_Test>();

        // Resultados de la ejecución
        public ErrorStatusTypes CurrentErrorStatus;
        public double ExpendedTimeseconds;
        public int SourceRows, DestinationRows;

        public ABA_Test()
        {
        }

        // Los tests los ejecuta siempre el TestRunner que recibe InitTests
        public ABA_Test(TestRunner runner)
        {
        }
    }
}
