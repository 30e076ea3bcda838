-- Filas de ejemplo para ./start.sh: un pedido bien formado, uno con fallas y un recibo de caja.
INSERT INTO dbo.AD_TBL_PEDIDO (PEDIDO_CODIGO, F430_referencia, XML) VALUES ('PED-0001', 'REF 430-1', '<Datos><Linea>000000100000101001</Linea><Linea>000000299990101001</Linea></Datos>');
INSERT INTO dbo.AD_TBL_PEDIDO (PEDIDO_CODIGO, F430_referencia, XML) VALUES ('PED-0002', 'REF 430-2', '<Datos><Linea>000000100000101002</Linea><Linea>000000399990101001</Linea></Datos>');
INSERT INTO dbo.AD_TBL_RC (PAGO_CODIGO, F357_referencia, XML) VALUES ('PAG-0001', 'REF 357-1', '<Datos><Linea>000000100000101001</Linea><Linea>000000299990101001</Linea></Datos>');
GO
