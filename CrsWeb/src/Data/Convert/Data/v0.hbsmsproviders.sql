-- SMS-провайдер для системних SMS (SmsService, розділ "Sms" налаштувань). Адреса вказує на цю
-- машину (локальний замінник API провайдера, stubs/SmsGateway); для іншої змініть HBSMSPROVIDERS.APIURL.
INSERT INTO hbsmsproviders (provider, name, description, link, apiurl) VALUES
(2, 'TurboSMS', 'Розсилання SMS', '', 'http://127.0.0.1:5082/message/send.json');
