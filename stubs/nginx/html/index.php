<?php echo "PHP " . PHP_VERSION . " ran"; ?>
