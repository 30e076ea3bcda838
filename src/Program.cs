/*
 * Runs one processing pass under a named mutex, so a second copy only prints a notice and exits.
 * The owning copy calls ValidarTransaccion(1). A positive result drives an orders call, then a
 * five-second pause and a cash-receipt call with 0. Any other result goes straight to the receipt
 * call. Each result is printed in a summary block, and an exception ends the pass with its
 * message.
 */
using System;
using System.Threading;
using OBVOLIA.ServiceReference1;

namespace OBVOLIA
{
    class Program
    {
        static void Main(string[] args)
        {
            // The Mutex constructor sets this to true only when it created the mutex, which means
            // this thread owns it.
            bool instanceCountOne = false;

            // The mutex name comes from the name_app setting, so copies started with the same
            // setting exclude each other. When the mutex already exists, initiallyOwned does not
            // give this thread ownership.
            Mutex mtx = new Mutex(true, Properties.Settings.Default.name_app, out instanceCountOne);
            try
            {
                if (instanceCountOne == true)
                {

                    WS ws = new WS();
                    try
                    {
                        Console.WriteLine("Transaccion Iniciada...");
                        // Only a result above zero selects the orders-then-receipts path. Zero or
                        // negative skips straight to receipts.
                        int validartransaccion = ws.ValidarTransaccion(1);
                        
                        if (validartransaccion > 0)
                        {
                            // The validated value goes in as the fourth argument, and the other
                            // three are empty or zero.
                            string rPed = ws.ProcesarPedidos("", "", 0, validartransaccion);  

                            // The result is compared as the string "0". Any other text is printed
                            // on its own line under the header, while "0" is printed inline.
                            if (rPed != "0")
                            {
                                
                                    Console.Write("RESUMEN PEDIDO====================================\n" +
                                          "PEDIDOS PROCESADOS: \n" + rPed);
                                
                                    Console.WriteLine("---------------------------------------");
                               
                            }
                            else
                            {
                                
                                    Console.Write("RESUMEN PEDIDO====================================\n" +
                                          "PEDIDOS PROCESADOS: " + rPed + "\n");
                                
                                    Console.WriteLine("---------------------------------------\n");
                                
                            }
                            // Waits five seconds between the orders call and the receipt call.
                            Thread.Sleep(5000);
                            Console.WriteLine("\nProcesando Recibos de Caja...");
                            // Resetting to 0 makes the second call the one the output labels as
                            // cash receipts.
                            validartransaccion = 0;
                            string rRc = ws.ProcesarPedidos("","",0,validartransaccion);
                            if (rRc != "0" )
                            {
                               
                                    Console.Write("RESUMEN RECIBO DE CAJA============================\n" +
                                         "RECIBOS DE CAJA PROCESADOS: \n" +  rRc+"\n");
                                
                                    Console.WriteLine("---------------------------------------\n");
                               
                            }
                            else
                            {
                                
                                    Console.Write("RESUMEN RECIBO DE CAJA============================\n" +
                                                "RECIBOS DE CAJA PROCESADOS: " +  rRc + "\n");
                                
                                    Console.WriteLine("---------------------------------------\n");
                                

                            }

                        }
                        else
                        {
                            // Here validartransaccion is zero or negative and is passed unchanged,
                            // with no pause first.
                            Console.WriteLine("\nProcesando Recibos de Caja...");
                            string rRc = ws.ProcesarPedidos("", "", 0,validartransaccion);
                            if(rRc != "0" )
                            {
                               
                                    Console.Write("RESUMEN RECIBO DE CAJA============================\n" +
                                       "RECIBOS DE CAJA PROCESADOS: \n" + rRc + "\n");
                                
                                    Console.WriteLine("---------------------------------------\n");
                               
                            }
                            else
                            {
                                
                                    Console.Write("RESUMEN RECIBO DE CAJA============================\n" +
                                     "RECIBOS DE CAJA PROCESADOS: " + rRc + "\n");
                                
                                    Console.WriteLine("---------------------------------------\n");
                                

                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception from any call skips the remaining steps. The finally block
                        // still runs.
                        Console.WriteLine("Se presentó un error durante el procesamiento, no se ejecutó completamente:" + "\n" +ex.Message);
                       
                    }

                }
                else
                {
                    // This copy never touches the web service.
                    Console.Write("Ya hay una nueva instancia en proceso");
                }
            }
            finally
            {
                // Only the owning copy releases, because ReleaseMutex on a mutex the thread does
                // not own throws.
                if (instanceCountOne)
                    mtx.ReleaseMutex();
            }
        }
    }
}
