/*
 * Reads a serial number from a copied Access database and passes it, with the request's fields, to
 * the external SSTServices.exe helper. GetSerial makes a fresh copy of the Start.od template,
 * reads the value through ODBC, and then deletes the copy. SSTServicesExec needs a nonzero serial
 * before it starts the helper, then waits for the helper to exit. Any failure reaches the caller
 * as a ConflictException.
 */
using System;
using System.IO;
using System.Data.Odbc;
using System.Diagnostics;
using SST.Exceptions;
using Dapper;
using DAL.Workflow.ApplicationContext;
using Models.Workflow.ProcessSST;
using Models.Workflow.Resource;

namespace BLL.Workflow.AppServices.ProcessSST
{
    public class SSTServicesCallAppService : _IAppServices.ProcessSST.ISSTServicesCallAppService
    {
        /// <summary>
        /// Returns the first Serial in CompanyData. It returns 0 when the table is empty or when
        /// any step throws, and it removes the temporary copy in both cases.
        /// </summary>
        private int GetSerial()
        {
            string emptyFilePath = AppConfiguration.SolutionPhysicalPath + "Start.od";
            string filePath = AppConfiguration.SolutionPhysicalPath + "Start.mdb";

            try
            {
                // File.Copy without overwrite throws if the target exists, so a copy left over
                // from an earlier call is removed first.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                File.Copy(emptyFilePath, filePath);
                var connectionString = @"Driver={Microsoft Access Driver (*.mdb, *.accdb)};DBQ=" + filePath + ";";
                using var connection = new OdbcConnection(connectionString);
                connection.Open();
                var serial = connection.QueryFirstOrDefault<int>("SELECT Serial FROM CompanyData");
                connection.Close();
                File.Delete(filePath);
                return serial;
            }
            catch (Exception)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }

            return 0;
        }

        public void SSTServicesExec(SSTServicesDto dto)
        {
            try
            {
                int serial = GetSerial();

                // Zero is GetSerial's only failure signal, so no helper is started without a real
                // serial.
                if(serial == 0)
                {
                    throw new CustomException(ValidationMessageRes.MsgGeneralError);
                }

                ProcessStartInfo start = new();
                start.FileName = AppConfiguration.SolutionPhysicalPath + "SSTServices.exe";
                // The helper receives its arguments by position, in this order: serial, action,
                // employee code, year, month.
                start.ArgumentList.Add($"{serial}");
                start.ArgumentList.Add($"{dto.Action}");
                start.ArgumentList.Add($"{dto.EmployeeCode}");
                start.ArgumentList.Add($"{dto.Year}");
                start.ArgumentList.Add($"{dto.Month}");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                start.CreateNoWindow = true;
                using (Process process = Process.Start(start))
                {
                    // Both pipes are drained while the helper runs, so a full pipe cannot block it.
                    var errors = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // A nonzero exit code means failure, and the helper's stderr text becomes the
                    // exception message.
                    if (process.ExitCode != 0)
                    {
                        throw new CustomException(errors.Result);
                    }
                }
            }
            catch (Exception)
            {
                // Every exception, including the CustomExceptions thrown above, is replaced here
                // by the general message.
                throw new ConflictException(ValidationMessageRes.MsgGeneralError);
            }
        }
    }
}
